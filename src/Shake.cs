/*
 * Jitters a target transform randomly in its local X-Y plane around the position captured at
 * start, for a set duration, then restores that position and fires OnFinished. It can start itself
 * on Awake, optionally after a delay, and Reset stops it early.
 */
using UnityEngine;

public class Shake : MonoBehaviour
{
	public float duration = 0.2f;
	public float strength = 5f;
	public System.Action OnFinished;


	Vector3 originalPosition;
	bool started;
	float timer;

	public bool onAwake;
	public float onAwakeAfterDelay;
	public Transform shakeTarget;

    void Awake()
    {
        // The target defaults to this object's own transform.
        if (shakeTarget == null)
        {
            shakeTarget = transform;
        }

        if (onAwake)
        {
            if (onAwakeAfterDelay > 0f)
            {
                UnityHelpers.Delayed.Call(onAwakeAfterDelay, () =>
                {
                    StartShake(strength, duration);
                });
            }
            else
            {
                StartShake(strength, duration);
            }
        }
    }

	/// <summary>
	/// Called without arguments it uses 5 and 0.2, replacing any inspector values for later shakes.
	/// </summary>
	public void StartShake(float _strength = 5f, float _duration = 0.2f) 
    {
		strength = _strength;
		duration = _duration;
		// The origin is captured on each start, so starting again mid-shake takes the current
		// displaced position as the new origin.
		originalPosition = shakeTarget.localPosition;
		started = true;
		timer = 0f;
	}

    public void Reset()
    {
        // Puts the target back at the local position it started from.
        if (started)
        {
            shakeTarget.localPosition = originalPosition;
        }
        started = false;
        timer = 0f;
    }
	
	// Update is called once per frame
	void Update () 
    {
		if (started) 
        {
			timer += Time.deltaTime;
			Vector3 offset = Random.onUnitSphere;
			// Scaling by (1, 1, 0) drops the Z component, so each offset lies in the X-Y plane
			// with length at most strength.
			offset.Scale(Vector3.right + Vector3.up);
			shakeTarget.localPosition = originalPosition + offset * strength;
			// The frame that crosses duration still applies an offset first, then the restore
			// below overwrites it.
			if (timer >= duration) 
            {
				shakeTarget.localPosition = originalPosition;
				started = false;
                if (OnFinished != null)
                {
                    OnFinished();
                }
			}
		}
	}
}
