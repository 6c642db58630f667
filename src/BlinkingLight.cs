/*
 * Makes a Light flicker by chaining steps. Each step tweens the light to a random strength over a
 * random time, then a call starts the next step, repeating until the object is destroyed.
 */
using UnityEngine;

public class BlinkingLight : MonoBehaviour {

	private Light	lightRef;

	private	UnityHelpers.Sequence	sequence;

	public	float	minDelta = 0.05f;
	public	float	maxDelta = 0.15f;
	public	float	minStrength = 0.1f;
	public	float	maxStrength = 1.2f;

	// Use this for initialization
	void Start ()
	{
		lightRef = GetComponent<Light>();
		RepeatBlink();
	}

	void RepeatBlink()
	{
		if(gameObject == null)
			return;

		// Float Random.Range includes both ends, so each blink time lies between minDelta and
		// maxDelta.
		float blinkTime = UnityEngine.Random.Range(minDelta, maxDelta);

		sequence = new UnityHelpers.Sequence(
			new UnityHelpers.TweenLight(lightRef.color, lightRef.range, UnityEngine.Random.Range(minStrength,maxStrength), blinkTime),
			new UnityHelpers.Call(()=>{RepeatBlink();}));

		sequence.Start(gameObject);
	}

	void OnDestroy()
	{
		if(sequence != null)
		{
			sequence.Abort();
			sequence = null;
		}
	}
}
