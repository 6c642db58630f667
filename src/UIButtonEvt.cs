/*
 * Each instance listens for one chosen NGUI input trigger and dispatches eventName through Evt
 * when it fires. mHighlighted remembers the last hover state seen while enabled, so OnEnable can
 * replay the hover check after the object is re-enabled.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to an object will dispatch the named event when the chosen trigger fires on it.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Event")]
public class UIButtonEvt : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,	
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}
	
	public string eventName;
	
	public Trigger trigger = Trigger.OnClick;
	
	bool mStarted = false;
	bool mHighlighted = false;
	
	void Start () { mStarted = true; }

	void OnEnable ()
	{
		// The check runs only after Start and only if the pointer was over the object when last
		// seen, so a pointer that left while the component was disabled still produces OnMouseOut.
		if (mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject));
	}

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if ((isOver && trigger == Trigger.OnMouseOver) ||
				(!isOver && trigger == Trigger.OnMouseOut))
			{
				Send();
			}
			// Updated only while the component is enabled, so hovers during disabled periods are
			// not recorded.
			mHighlighted = isOver;
		}
	}
	
	
	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if ((isPressed && trigger == Trigger.OnPress) ||
				(!isPressed && trigger == Trigger.OnRelease))
			{
				Send();
			}
		}
	}
	
	void OnClick () { if (enabled && trigger == Trigger.OnClick) Send(); }
	void OnDoubleClick()
	{
		if (enabled && trigger == Trigger.OnDoubleClick)
			Send ();
	}

	void Send()
	{		
		// An empty or null eventName makes every trigger do nothing.
		if ( ! string.IsNullOrEmpty(eventName) )
		{
	        Evt.Dispatch(eventName );
		}
	}

}
