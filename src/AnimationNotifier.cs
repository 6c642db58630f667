/*
 * When NotifyAnimFinished is called, dispatches the fixed ANIM_FINISHED event string through Evt.
 */
using UnityEngine;

public class AnimationNotifier : MonoBehaviour {

	public struct Event
	{
		public const string ANIM_FINISHED = "EventsCaller.ANIM_FINISHED";
	}

	public void NotifyAnimFinished()
	{
		Evt.Dispatch(Event.ANIM_FINISHED);
	}
}
