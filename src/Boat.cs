/*
 * Moves a boat along with a followed transform and steers it, driven entirely by named events.
 * Awake registers handlers that set the run, rotate and accelerate flags or advance the path
 * index, and OnDestroy unregisters them. LateUpdate runs after the followed transform has moved.
 * It copies that transform's x and z at the starting height, ramps the engine pitch, optionally
 * turns the boat toward the camera or the current path node, and always eases the nose back to
 * horizontal.
 */
using UnityEngine;


#region Main Class : Boat



[RequireComponent(typeof(AudioSource))]
public class Boat : MonoBehaviour
{
    #region Fields and Properties

    float startPosY;    
    private bool run;
    private bool fixR;
    private bool accelerate;
	public Transform majorTransf;
	public Transform camTransf;
	
	private Quaternion qTo;
	AudioSource audioSource;
    
    /// <summary>
    /// Height above the starting y of the aim point used while accelerating; boatTargetTmp ramps
    /// between 0 and this value.
    /// </summary>
    const float boatTarget = 0.5f;

    float boatTargetTmp;

	public Transform[] path; // Boat path nodes
	private int pointNr; // Iteration of the path

	// Event Names
	public string eventNameOn = "EngineOn";
	public string eventNameOff = "EngineOff";
	public string eventFixRotaterOn = "FixRotateOn";
	public string eventFixRotateOff = "FixRotateOff";
	public string eventAccelerateOn = "AccelerateOn";
    public string eventAccelerateOff = "AccelerateOff";
	public string eventNextPoint = "NextPoint";

    #endregion

	void Awake()
	{
		RegisterEvents();
	}

	#region Event Logic

	/// <summary>
	/// Uses the event name fields as they are at Awake, so changing them later does not move the
	/// handlers.
	/// </summary>
	private void RegisterEvents()
	{
		Evt.Register(eventNameOn, Run);
		Evt.Register(eventNameOff, Stop);
		Evt.Register(eventFixRotaterOn, FixRotateOn);
		Evt.Register(eventFixRotateOff, FixRotateOff);
	    Evt.Register(eventAccelerateOn, AccelerateOn);
		Evt.Register(eventAccelerateOff, AccelerateOff);
		Evt.Register (eventNextPoint, NextPoint);
	}

	private void UnregisterEvents()
	{
		Evt.Unregister(eventNameOn, Run);
		Evt.Unregister(eventNameOff, Stop);
		Evt.Unregister(eventFixRotaterOn, FixRotateOn);
		Evt.Unregister(eventFixRotateOff, FixRotateOff);
	    Evt.Unregister(eventAccelerateOn, AccelerateOn);
		Evt.Unregister(eventAccelerateOff, AccelerateOff);
		Evt.Unregister (eventNextPoint, NextPoint);
	}

	void Start()
	{
		audioSource = GetComponent<AudioSource>();
		startPosY = transform.position.y;
	}

	void Run()
	{
		run = true;
	}

	void Stop()
	{
		run = false;
	}

	void FixRotateOn()
	{
		fixR = true;
	}

	void FixRotateOff()
	{
		fixR = false;
	}

	void AccelerateOn()
	{
		accelerate = true;
	}

	void AccelerateOff()
	{
		accelerate = false;
	}

	/// <summary>
	/// Cycles through path and wraps to 0; with three nodes the index goes 0, 1, 2, 0.
	/// </summary>
	void NextPoint()
	{
		if (pointNr + 1 < path.Length) {
			pointNr++;
			} else {
				pointNr = 0;  
				}
		}

	void OnDestroy()
	{
		UnregisterEvents();
	}

	#endregion

	#region Unity Lifecycles
	
	void LateUpdate ()
	{
		if(run == true)
		{
			transform.position = new Vector3(majorTransf.position.x, startPosY, majorTransf.position.z);

			if(accelerate == true)
			{
				// Pitch climbs by one per second up to 1.5 while accelerating and falls back to 1
				// otherwise, so the full swing takes half a second.
				audioSource.pitch = audioSource.pitch < 1.5f ? audioSource.pitch + Time.deltaTime : 1.5f;
			} else {
				audioSource.pitch = audioSource.pitch > 1f ? audioSource.pitch - Time.deltaTime : 1f;
			}
			if(!audioSource.isPlaying)
				audioSource.Play();
			
			if(fixR == true)
			{
				Vector3 newTarget;
				
				// While accelerating, the boat turns toward the camera position; otherwise it
				// turns toward the current path node. The raised target tilts the bow toward a
				// point up to 0.5 units higher.
				if(accelerate == true)
				{
					boatTargetTmp = boatTargetTmp < boatTarget ? boatTargetTmp + Time.deltaTime : boatTarget;
					
					newTarget = new Vector3(camTransf.position.x, startPosY + boatTargetTmp, camTransf.position.z);
				} else {
					boatTargetTmp = boatTargetTmp > 0 ? boatTargetTmp - Time.deltaTime : 0;
					
					newTarget = new Vector3(path[pointNr].position.x, startPosY + boatTargetTmp, path[pointNr].position.z);
				}
				
				if(!audioSource.isPlaying)
					audioSource.Play();
				
				Vector3 euler= Quaternion.LookRotation(newTarget-transform.position, transform.up).eulerAngles;
				// A Slerp factor of deltaTime times 5 turns the boat by a fraction of the
				// remaining angle each frame instead of snapping.
				transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(euler), Time.deltaTime * 5f);
			}
		}
		
		
		// Runs even when stopped: blends forward toward its horizontal projection, so any pitch
		// left by steering settles back to level.
		Vector3 targetForward = transform.forward;
		targetForward.y = 0;
		transform.forward = Vector3.Lerp ( transform.forward, targetForward.normalized, Time.deltaTime );
		
	}

	#endregion

}

#endregion
