/*
 * Plays the Animation component's default clip every time the object is enabled, and does nothing
 * when there is no Animation component.
 */
using UnityEngine;

public class PlayAnimationOnEnable : MonoBehaviour
{
	void OnEnable ()
	{
		Animation anim = GetComponent<Animation>();
		if (anim != null) {
			anim.Play();
		}
	}

}
