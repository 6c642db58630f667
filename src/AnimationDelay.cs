/*
 * Plays the required Animation component once the configured delay has passed, using a delayed
 * call scheduled from Start.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationDelay : MonoBehaviour {

	public float delay = 0f;
	private	Animation	animationComponent;

	// Use this for initialization
	void  Start () {
		UnityHelpers.Delayed.Call(delay,EnableAnimation);
		animationComponent = (Animation)GetComponent<Animation>();
	}

	void EnableAnimation()
	{
		animationComponent.Play();
	}


}
