/*
 * Sets the target component's enabled flag to enable whenever the named event fires; listening
 * starts in Start and ends in OnDestroy.
 */
using UnityEngine;

public class EnableComponentOnEvent : MonoBehaviour
{

	public Behaviour target;

	public string eventName;

	public bool enable;

	private void Start()
	{
		EvtBase<EvtDelegate>.Register(eventName, OnEvent);
	}

	private void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister(eventName, OnEvent);
	}

	private void OnEvent()
	{
		target.enabled = enable;
	}
}
