/*
 * Lets named events drive the CameraPathAnimator on the same object, with the names in the public
 * fields mapped to Play, Pause and Seek. Handlers are registered in Awake and removed in OnDestroy
 * using the same field values, so the names have to be final before Awake runs.
 */
using UnityEngine;

public class CameraPathStartStop : MonoBehaviour
{
	/// <summary>
	/// Cached in Awake before events are registered, so an event arriving before Start finds the animator.
	/// </summary>
	private CameraPathAnimator cpa;

	public string eventNameOn = "On";

	public string eventNameOff = "Off";

	public string eventNameSetSeek = "ss";

	private void Awake()
	{
		cpa = GetComponent<CameraPathAnimator>();
		RegisterEvents();
	}

	private void Start()
	{
		cpa = GetComponent<CameraPathAnimator>();
	}

	private void RegisterEvents()
	{
		EvtBase<EvtDelegate>.Register(eventNameOn, On);
		EvtBase<EvtDelegate>.Register(eventNameOff, Off);
		EvtBase<EvtDelegate<string>>.Register(eventNameSetSeek, SetSeek);
	}

	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate>.Unregister(eventNameOn, On);
		EvtBase<EvtDelegate>.Unregister(eventNameOff, Off);
		EvtBase<EvtDelegate<string>>.Unregister(eventNameSetSeek, SetSeek);
	}

	private void OnDestroy()
	{
		UnregisterEvents();
	}

	private void On()
	{
		cpa.Play();
	}

	private void Off()
	{
		cpa.Pause();
	}

	private void SetSeek(string seek)
	{
		// float.Parse uses the current culture and throws on text that is not a number; "2.5"
		// gives 2.5 only where '.' is the decimal separator.
		float num = float.Parse(seek);
		cpa.Seek(num);
	}
}
