/*
 * Flies a helicopter in response to named events. EngineOn and EngineOff toggle flight, NextPoint
 * advances a looping path index, and DestroyMe removes the helicopter. While flying, it moves
 * toward the Player-tagged object each frame, turns toward the current path child, and rolls
 * depending on whether it is above or below the L reference.
 */
using UnityEngine;

public class Helicopter : MonoBehaviour
{
	public string eventNameOn = "EngineOn";
	
	public string eventNameOff = "EngineOff";
	
	public string eventNextPoint = "NextPoint";
	
	public string eventDestroyMe = "DestroyMe";
	
	private Transform majorTransf;
	
	private bool run;
	
	public Transform path;
	
	public Transform rotor1;
	
	public Transform rotor2;
	
	public Transform L;
	
	AudioSource audioSource;
	
	void Awake ()
	{
		RegisterEvents();
	}
	
	void Start () //Awake could make this fail in Editor.
	{
		GameObject go = GameObject.FindGameObjectWithTag("Player");
		majorTransf = go.transform;
		audioSource = GetComponent<AudioSource>();
		audioSource.Play();
	}
	
	private int pointNr;
	
	void LateUpdate ()
	{
		// -90 × 10 gives 900 degrees per second about the local Y axis.
		rotor1.Rotate(0, -90 * Time.deltaTime * 10, 0);
		
		
		if (run) {
			// Moves at 15 units per second toward the player's position, not toward the path point
			// it faces.
			transform.position = Vector3.MoveTowards(transform.position, majorTransf.position, 15 * Time.deltaTime);
			
			Vector3 rel = Quaternion.LookRotation(path.GetChild(pointNr).position - transform.position, transform.up).eulerAngles;
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(rel), Time.deltaTime * 0.45F);
			
			if (transform.position.y > L.transform.position.y) {
				transform.Rotate(Vector3.forward * -Time.deltaTime);
			} else {
				transform.Rotate(Vector3.forward * Time.deltaTime);
			}
		} else {
			// rotor2 spins only while not flying, at 1350 degrees per second.
			rotor2.Rotate(90 * Time.deltaTime * 15, 0, 0);
		}
	}
	
	void Run ()
	{
		run = true;
	}
	
	void Stop ()
	{
		run = false;
	}
	
	void NextPoint ()
	{
		// The index wraps to 0 past the last child; with 3 path children, index 2 becomes 0.
		pointNr = (pointNr + 1 < path.childCount) ? pointNr + 1 : 0;
	}
	
	void RegisterEvents ()
	{
		EvtBase<EvtDelegate>.Register(eventDestroyMe, DestroyMe);
		EvtBase<EvtDelegate>.Register(eventNameOn, Run);
		EvtBase<EvtDelegate>.Register(eventNameOff, Stop);
		EvtBase<EvtDelegate>.Register(eventNextPoint, NextPoint);
	}
	
	void UnregisterEvents ()
	{
		EvtBase<EvtDelegate>.Unregister(eventDestroyMe, DestroyMe);
		EvtBase<EvtDelegate>.Unregister(eventNameOn, Run);
		EvtBase<EvtDelegate>.Unregister(eventNameOff, Stop);
		EvtBase<EvtDelegate>.Unregister(eventNextPoint, NextPoint);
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
