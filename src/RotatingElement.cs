/*
 * Swings an object back and forth about its Z axis while enabled, and restores its starting
 * rotation when disabled.
 */
using UnityEngine;

public class RotatingElement : MonoBehaviour 
{
	public float angle = 3;
	public float duration = 4;
	public bool pingpong = true;

	private UnityHelpers.RepeatForever rep;
	private Quaternion originalRotation;

	private void OnEnable()
	{
		this.originalRotation = this.gameObject.transform.rotation;

		// Starts at +angle/2 so the eased -angle then +angle sequence swings evenly around the
		// original rotation; for example, an angle of 3 swings between +1.5 and -1.5.
		gameObject.transform.Rotate(new Vector3(0,0,this.angle * 0.5f));
		
		UnityHelpers.RotateBy rotateLeft = new UnityHelpers.RotateBy(new Vector3(0, 0, -this.angle), duration);
		UnityHelpers.RotateBy rotateRight = new UnityHelpers.RotateBy(new Vector3(0, 0, this.angle), duration);

		UnityHelpers.EaseSineInOut easedRotationLeftAction = new UnityHelpers.EaseSineInOut(rotateLeft);
		UnityHelpers.EaseSineInOut easedRotationRightAction = new UnityHelpers.EaseSineInOut(rotateRight);

		// Without pingpong, a single uneased rotateRight repeats.
		UnityHelpers.Sequence sequence = (pingpong) ? new UnityHelpers.Sequence(easedRotationLeftAction, easedRotationRightAction) : new UnityHelpers.Sequence(rotateRight);

		this.rep = new UnityHelpers.RepeatForever(sequence);

		this.rep.Start(gameObject);
	}

	private void OnDisable()
	{
		this.rep.Abort();
		this.rep = null;

		gameObject.transform.rotation = this.originalRotation;
	}
}
