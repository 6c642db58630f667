/*
 * Fades this object's panel, or its widget when there is no panel, in when it is enabled, and out
 * when Hide is called, after which it deactivates the object. Enabling zeroes alpha and flags a
 * show that Update starts on the next frame. A hide aborts any running show and lists the object
 * in UIMap.hiddingObjects until the fade ends. currentAction holds one action at a time, and each
 * new one aborts the last.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;
using System;

public class UIGenericInOut : MonoBehaviour 
{
	public enum Mode
	{
		defaultMode,
		fastDefaultMode,
		popup
	}

	public Mode mode = Mode.defaultMode;

	UIWidget widget;
	UIPanel panel;

	float shortTime = 0.2f;
	float mediumTime = 0.5f;
	float longTime = 0.7f;

	UnityHelpers.Action currentAction;
	bool start = false;
	bool justStarted = false;

    [System.NonSerialized]
    [HideInInspector]
    public bool siblingAnimation = false;
	
	public List<UIGenericInOut> siblings = new List<UIGenericInOut>();
	
	public Action<UIGenericInOut> OnFadeInFinish;
	
	void Awake()
	{
		panel = gameObject.GetComponent<UIPanel>();
		if (panel == null)
		{
			widget = gameObject.SafeComponent<UIWidget>();
		}
	}
	
	public void Hide()
	{
		Hide(null);
	}

	public void Hide(List<GameObject> viewsToEnable)
    {
        if(viewsToEnable != null) 
        {
			foreach (GameObject view in viewsToEnable) 
			{
				var scr = view.GetComponent<UIGenericInOut>();

				// Only views that carry this component and appear in the siblings list are
				// switched to the fast show, which has no initial delay.
				if (scr && siblings.Contains(scr))
				{
					scr.siblingAnimation = true;
				}
			}
        }
        StopCurrentAction();
        StartHide();
    }
	
	void OnEnable()
	{
		StopCurrentAction();
		start = true;

		SetAlpha(0f);
	}

	void StopCurrentAction()
	{
		//Abort any current action
		if(currentAction != null)
		{
			currentAction.Abort();
			currentAction = null;
		}
	}

	void StartHide()
	{
		justStarted = false;
		start = false;

		if(!UIMap.hiddingObjects.Contains(gameObject))
		{
			UIMap.hiddingObjects.Add(gameObject);
		}

		var fade = panel == null ? (ActionInterval)new FadeUIWidgetTo(0, shortTime) : (ActionInterval)new FadeUIPanelTo(0, shortTime);

		var ease = new EaseSine01Concave(fade);

		var callback = new Call(() => 
		{
			// The component may be destroyed before the fade ends; the Unity null check skips the
			// cleanup in that case.
			if(this)
			{
				currentAction = null;
				gameObject.SetActive(false);
				UIMap.hiddingObjects.Remove(gameObject);
			}
		});

		currentAction = new Sequence(ease, callback);
		// An aborted hide, such as by re-enabling, only removes the list entry; the object is left
		// active, so the show that aborted it runs.
		currentAction.onAbort = () =>
		{
			UIMap.hiddingObjects.Remove(gameObject);
		};

		currentAction.Start(this.gameObject);

	}

	void StartShow()
	{
        var originalMode = mode;
		// The mode is overridden only while this show is built and is restored below, so the
		// inspector setting is kept.
		if(siblingAnimation)
		{
			mode = Mode.fastDefaultMode;
		}

		// Default mode waits 0.5 s and then fades in over longTime. Fast mode skips the wait.
		// Popup scales up from 0.7 while fading over mediumTime.
		switch(mode)
		{
		case Mode.defaultMode:
			SetAlpha(0f);

			var delay1 = new DelayTime(0.5f);
			var fadeIn1 = panel == null ? (ActionInterval) new FadeUIWidgetTo(1, longTime) : (ActionInterval) new FadeUIPanelTo(1, longTime);
		    var easeInOut = new EaseExponentialOut(fadeIn1); 

			var callback = new Call(() => 
			{
				currentAction = null;
				NotifyFadeInFinish();
			});
			currentAction = new Sequence(delay1, easeInOut, callback);
			break;

		case Mode.fastDefaultMode:

			SetAlpha(0f);

			var fadeIn12 = panel == null ? (ActionInterval) new FadeUIWidgetTo(1, longTime) : (ActionInterval) new FadeUIPanelTo(1, longTime);
			var easeInOut2 = new EaseExponentialOut(fadeIn12); 
			
			var callback2 = new Call(() => 
			{
				currentAction = null;
				NotifyFadeInFinish();
			});
			currentAction = new Sequence(easeInOut2, callback2);

			break;

			
		case Mode.popup:
			
			SetAlpha (0);
			transform.localScale = Vector3.one * 0.7f;
			
			var fadeIn2 = panel == null ? (ActionInterval) new FadeUIWidgetTo(1, mediumTime) : (ActionInterval) new FadeUIPanelTo(1, mediumTime);
			var easeInOut3 = new EaseExponentialOut(fadeIn2);
			
			var scaleTo = new ScaleTo(Vector3.one, mediumTime, false);
			var easeInOut4 = new EaseExponentialOut(scaleTo); 
			
			var simultaneity = new Simultaneity(easeInOut3, easeInOut4);
			
			var finishCall = new Call(() => 
			{
				currentAction = null;
				NotifyFadeInFinish();
			});
			
			currentAction = new Sequence(simultaneity, finishCall);

			break;
		}

        mode = originalMode;

		currentAction.Start(this.gameObject);

		justStarted = true;
	}
	
	void NotifyFadeInFinish()
	{
		if(OnFadeInFinish != null)
		{
			OnFadeInFinish(this);
		}
	}
	
	void Update () 
	{
		// StartShow sets this flag at its end, so in the frame after a show starts, alpha is
		// forced back to zero once more.
		if(justStarted)
		{
			justStarted = false;
			SetAlpha(0f);
		}
		
		if(start)
		{
			start = false;
			StartShow();
		}
	}
	
	void SetAlpha(float alpha)
	{
		if(panel == null)
		{
			widget.alpha = 0f;
		}
		else
		{
			panel.alpha = 0f;
		}
	}
}
