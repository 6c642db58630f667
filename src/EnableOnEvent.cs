/*
 * Activates or deactivates a target GameObject when a named event fires, either at once or after
 * delay seconds. Listening starts in Start and stops in OnDestroy.
 */
using UnityEngine;
using UnityHelpers;

public class EnableOnEvent : MonoBehaviour {

	public GameObject target;

	public string eventName;

	public bool enable;

	public float delay = 0f;

	void Start () {
		EvtBase<EvtDelegate>.Register(eventName, OnEvent);
	}

	void OnDestroy () {
		EvtBase<EvtDelegate>.Unregister(eventName, OnEvent);
	}

	void OnEvent() {
		if(delay > 0f) {
            Delayed.Call(delay, delegate {
                target.SetActive(enable);
            }, this.gameObject);
		}
		else {
			target.SetActive(enable);
		}
	}

}
