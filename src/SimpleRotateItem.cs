/*
 * Spins the object endlessly around axis, one full turn per randomized duration. The turn is
 * negative when right is set. On enable the object also gets a random start turn around its local
 * up axis.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class SimpleRotateItem : MonoBehaviour
{

	public float duration = 10;
	public float randomDuration = 0;
    public float randomStartAngle = 0;

    public bool right = true;
	public Vector3 axis = Vector3.up;

	UnityHelpers.RepeatForever action;


    void OnEnable() 
	{
        float randomStart = UnityEngine.Random.Range(-randomStartAngle, randomStartAngle);
        gameObject.transform.Rotate(new Vector3(0, 1, 0), randomStart);
        

		// Duration is drawn from duration ± randomDuration, so 10 and 2 give 8 to 12 seconds per
		// turn.
		float dur = UnityEngine.Random.Range(duration - randomDuration, duration + randomDuration);
		action = new UnityHelpers.RepeatForever(new UnityHelpers.RotateBy(axis * (right?-1:1) *  360, dur));

		action.Start(this.gameObject);
	}
	/// <summary>
	/// Stops any running spin and starts a new one with a freshly drawn duration.
	/// </summary>
	public void Reset()
	{
		if (action != null)
		{
			action.Abort();
		}
		float dur = UnityEngine.Random.Range(duration - randomDuration, duration + randomDuration);
		action = new UnityHelpers.RepeatForever(new UnityHelpers.RotateBy(axis * (right?-1:1) *  360, dur));

		action.Start(this.gameObject);

	}
	void OnDisable() 
	{
		action.Abort();
		// Cleared so Reset and OnEnable start from no action.
		action = null;
	}
}
