/*
 * Shows one pop-up label at a time in answer to named events. Start registers one delegate per
 * MessageLink in events, and firing that event queues the link unless a message is already
 * showing. Each Update with nothing showing picks the queued link with the highest priority, drops
 * the rest, aborts the previous animation and starts two actions on the label. One clears
 * IsShowing after the fade-in plus show time; the other fades and scales the label in, holds,
 * fades it out and deactivates it. Because IsShowing clears before the fade-out ends, a new
 * message can abort one that is still fading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;

public class BadassMessages : MonoBehaviour
{

#region Monobehaviour Lifecycle
	
	void Start ()
	{
		foreach(MessageLink messageLink in events) {
			// The local copy gives each delegate its own link. The dictionary keeps that same
			// delegate instance so OnDestroy can unregister it.
			var localMessageLink = messageLink;
			var @delegate = new EvtDelegate(() => {
				Queue(localMessageLink);	
			});
			delegates.Add(messageLink, @delegate);
			Evt.Register(messageLink.eventName, @delegate);
		}	
	}
	
	void OnDestroy ()
	{
		foreach(MessageLink messageLink in events) {
			if(delegates.ContainsKey(messageLink)) {
				Evt.Unregister(messageLink.eventName, delegates[messageLink]);
			}
		}
		delegates = null;
	}
	
	void Queue (MessageLink link)
	{
		// Events fired while a message is showing are dropped, not deferred.
		if(IsShowing == true) {
			return;
		}
		queue.Add(link);
	}
	
	void Update ()
	{
		if(IsShowing == true) {
			return;
		}
		
		MessageLink evtToTrigger = null;
		if(queue.Count > 0) {
			foreach(MessageLink eventToAdd in queue) {
				// The comparison is strict, so among equal priorities the earliest queued link
				// wins.
				if(evtToTrigger == null || eventToAdd.priority > evtToTrigger.priority) {
					evtToTrigger = eventToAdd;
				}
			}
		}
		
		if(evtToTrigger != null) {
			queue.Clear();
			foreach(UnityHelpers.Action action in currentActions) {
				action.Abort();
			}
			currentActions.Clear();
			IsShowing = true;
			
			// With animationScale 1 and no additional time this gives 0.2 s in, 0.35 s shown and
			// 0.15 s out. A scale of 2 halves each to 0.1, 0.175 and 0.075 s, while
			// showAdditionalTime is added unscaled.
			var fadeInTime = 0.2f / evtToTrigger.animationScale;
			var showTime = 0.35f / evtToTrigger.animationScale + evtToTrigger.showAdditionalTime;
			var fadeOutTime = 0.15f / evtToTrigger.animationScale;
			
			var spriteToUse = evtToTrigger.sprite;
				
			var messageAction = new Sequence(
				new DelayTime(fadeInTime + showTime),
				new Call(delegate {
					IsShowing = false;
				})
			);
			messageAction.Start(spriteToUse.gameObject);
			
			spriteToUse.alpha = 0;
			spriteToUse.gameObject.SetActive(true);
			var originalSpriteScale = spriteToUse.transform.localScale;
			spriteToUse.transform.localScale = Vector3.zero;
			
			var fadeToFullAction = new FadeUIWidgetTo(1, fadeInTime);
			var scaleToAction = new EaseExponentialOut(new ScaleTo(originalSpriteScale, fadeInTime, true));
			var fadeInAction = new Simultaneity(
				fadeToFullAction,
				scaleToAction		
			);
			var showAction = new DelayTime(showTime);
			var fadeOutAction = new FadeUIWidgetTo(0, fadeOutTime);
			var disableAction = new Call(delegate {
				spriteToUse.gameObject.SetActive(false);
			});
			var fadeOutSequence = new Sequence(fadeInAction, showAction, fadeOutAction, disableAction);
			// Runs when a newer message aborts this one: restores the scale the label had before
			// it was shrunk to zero, and hides it.
			fadeOutSequence.onAbort = delegate {
				spriteToUse.transform.localScale = originalSpriteScale;
				spriteToUse.gameObject.SetActive(false);
			};
			fadeOutSequence.Start(spriteToUse.gameObject);
			
			currentActions.Add(messageAction);
			currentActions.Add(fadeOutSequence);
		}
	}

#endregion
	
#region Fields and Properties

	[SerializeField]
	public MessageLink[] events;
	
	private bool IsShowing = false;
	
	private Dictionary<MessageLink, EvtDelegate> delegates = new Dictionary<MessageLink, EvtDelegate>();
	private List<MessageLink> queue = new List<MessageLink>();
	private List<UnityHelpers.Action> currentActions = new List<UnityHelpers.Action>(2);

#endregion

#region Classes

    /// <summary>
    /// Inspector entry tying an event name to the label it shows, its priority and its timing
    /// modifiers.
    /// </summary>
    [System.Serializable]
    public class MessageLink
    {
        public UILabel sprite;
        public string eventName = string.Empty;
        public int priority = 0;
        public float showAdditionalTime = 0f;
        public float animationScale = 1;
    }

#endregion

}
