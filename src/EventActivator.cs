/*
 * Toggles GameObjects from named events. For each complete config, Awake registers one callback
 * that activates its GameObject under enableEventName and one that deactivates it under
 * disableEventName; OnDestroy unregisters both.
 */
using System;
using UnityEngine;

public class EventActivator : MonoBehaviour
{
	[Serializable]
	public class ActivationConfig
	{
		public GameObject go = null;
		/// <summary>
		/// Kept at runtime only, so that Unregister receives the same delegate instances that
		/// Register got.
		/// </summary>
		[NonSerialized]
		public EvtDelegate enableCallback = null;
		[NonSerialized]
		public EvtDelegate disableCallback = null;
		public string enableEventName = string.Empty;
		public string disableEventName = string.Empty;
	}

	public ActivationConfig[] configs = null;

	private void Awake()
	{
		RegisterEvents();
	}

	private void OnDestroy()
	{
		UnregisterEvents();
	}

	private void RegisterEvents()
	{
		if (configs != null)
		{
			for (int i = 0, iMax = configs.Length; i < iMax; i++)
			{
				ActivationConfig conf = configs[i];
				// A config needs both event names and a GameObject. UnregisterEvents repeats this
				// exact test, so it only touches configs that were registered here.
				if (conf != null && !string.IsNullOrEmpty(conf.enableEventName) && !string.IsNullOrEmpty(conf.disableEventName) && conf.go != null)
				{
					// conf is declared inside the loop body, so each lambda captures its own
					// config rather than the last one.
					conf.enableCallback = () => { conf.go.SetActive(true); };
					conf.disableCallback = () => { conf.go.SetActive(false); };
					Evt.Register(conf.enableEventName, conf.enableCallback);
					Evt.Register(conf.disableEventName, conf.disableCallback);
				}
			}
		}
	}

	private void UnregisterEvents()
	{
		if (configs != null)
		{
			for (int i = 0, iMax = configs.Length; i < iMax; i++)
			{
				ActivationConfig conf = configs[i];
				if (conf != null && !string.IsNullOrEmpty(conf.enableEventName) && !string.IsNullOrEmpty(conf.disableEventName) && conf.go != null)
				{
					Evt.Unregister(conf.enableEventName, conf.enableCallback);
					Evt.Unregister(conf.disableEventName, conf.disableCallback);
					conf.enableCallback = null;
					conf.disableCallback = null;
				}
			}
		}
	}
}
