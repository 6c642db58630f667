/*
 * Drives a helicopter that stays hidden and idle until TurnOn. It then follows one of two waypoint
 * paths, chosen by the Run0 or Run1 events, while facing the matching target and fading its sound
 * with camera distance. The event names are fields, registered in Awake and removed on destroy.
 */
using UnityEngine;

public class HelicopterHarbor: MonoBehaviour
{
	public string eventRun0 = "Run0";
	
	public string eventRun1 = "Run1";
	
	public string eventTunOnHeli = "TurnOn";
	
	public string eventDestroyMe = "DestroyMe";
	
	private bool run0;
	
	private bool run1;
	
	public Transform target0;
	
	public Transform target1;
	
	private Vector3 target;
	
	public Transform path0;
	
	public Transform path1;
	
	public Transform rotor1;
	
	public Transform rotor2;
	
	public Transform L;
	
	AudioSource audioSource;
	
	private int pointNr;
	
	private float audioVolumeFadeDistance = 40f;

	MeshRenderer[] go;
	
	void Awake ()
	{
		RegisterEvents();
	}
	
	void Start ()
	{
		// If any reference is missing, the component is disabled and the setup below is skipped.
		if (target0 == null || target1 == null || path0 == null || path1 == null) {
			enabled = false;
			return;
		}
		audioSource = GetComponent<AudioSource>();
		go = GetComponentsInChildren<MeshRenderer>();
		pointNr = 0;
		for (int i = 0; i < go.Length; i++) {
			go[i].enabled = false;
		}
		// The renderers are hidden and the component disabled, so LateUpdate does nothing until
		// TurnOn. The event handlers still run while the component is disabled.
		enabled = false;
	}
	
	void LateUpdate ()
	{
		if(PlayerManager.instance.paused) { return; }
		rotor1.Rotate(0, -90 * Time.deltaTime * 10, 0);
		rotor2.Rotate(90 * Time.deltaTime * 15, 0, 0);
		
		Vector3 destination = transform.position;
		
		// A waypoint advances once the helicopter is within 1 unit of it. With neither path
		// running, the destination is the current position, so the helicopter only hovers.
		if (run0 && pointNr < path0.childCount) {
			destination = path0.GetChild(pointNr).position;
			if (Vector3.Distance(destination, transform.position) < 1)
				NextPoint(path0);
		} else if (run1 && pointNr < path1.childCount) {
			destination = path1.GetChild(pointNr).position;
			if (Vector3.Distance(destination, transform.position) < 1)
				NextPoint(path1);
		}
		
		transform.position = Vector3.MoveTowards(transform.position, destination, 8 * Time.deltaTime);
		
		
		// target is captured when Run0 or Run1 is called, so later movement of the target
		// transform is not followed.
		Vector3 rel = Quaternion.LookRotation(target - transform.position, transform.up).eulerAngles;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(rel), Time.deltaTime * 0.45F);
		
		if (transform.position.y > L.transform.position.y) {
			transform.Rotate(Vector3.forward * -Time.deltaTime);
		} else {
			transform.Rotate(Vector3.forward * Time.deltaTime);
		}
		float volume = audioSource.volume;
		if (Vector3.Distance(transform.position , Camera.main.transform.position) > audioVolumeFadeDistance) {
			// Volume moves toward 0 at 1 per second beyond 40 units from the main camera, and
			// toward 1 within that distance.
			volume -= Time.deltaTime;
		} else {
			volume += Time.deltaTime;
		}
		audioSource.volume = Mathf.Clamp(volume, 0f, 1f);

	}
	
	void Run0 ()
	{
		run0 = true;
		run1 = false;
		target = target0.position;
		pointNr = 0;
	}
	
	void Run1 ()
	{
		run1 = true;
		run0 = false;
		target = target1.position;
		pointNr = 0;
	}
	
	void NextPoint (Transform path)
	{
		// The index stops at the last child instead of wrapping; for example, with 3 children it
		// stays at 2, so the helicopter holds at the final point.
		pointNr = (pointNr + 1 < path.childCount) ? pointNr + 1 : path.childCount - 1;
	}
	
	void TurnOn ()
	{
		enabled = true;
		audioSource.Play();
		for (int i = 0; i < go.Length; i++) {
			go[i].enabled = true;
		}
	}
	
	void RegisterEvents ()
	{
		EvtBase<EvtDelegate>.Register(eventDestroyMe, DestroyMe);
		EvtBase<EvtDelegate>.Register(eventRun0, Run0);
		EvtBase<EvtDelegate>.Register(eventRun1, Run1);
		EvtBase<EvtDelegate>.Register(eventTunOnHeli, TurnOn);
	}
	
	void UnregisterEvents ()
	{
		EvtBase<EvtDelegate>.Unregister(eventDestroyMe, DestroyMe);
		EvtBase<EvtDelegate>.Unregister(eventRun0, Run0);
		EvtBase<EvtDelegate>.Unregister(eventRun1, Run1);
		EvtBase<EvtDelegate>.Unregister(eventTunOnHeli, TurnOn);
	}
	
	void DestroyMe ()
	{
		Destroy(gameObject);
	}
	
	void OnDestroy ()
	{
		UnregisterEvents();
	}
}
