/*
 * Lets an animation event run whatever UnityEvent is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class CallOnAnimationEvent : MonoBehaviour {
	public UnityEvent method;

	public void AnimEvent() {
		if (method != null) {
			method.Invoke();
		}
	}
}
