/*
 * Each Advisor.EnableLoadingScreen event activates the target when the named loading screen is in
 * the list and deactivates it otherwise. Listening starts in Awake, so once the object has woken
 * it keeps listening while it is inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnableOnLoadingScreenEvent : MonoBehaviour {

	public GameObject target;

	public List<string> loadingScreens;

	void Awake () {
		EvtBase<EvtDelegate<string>>.Register("Advisor.EnableLoadingScreen", OnEnableLoadingScreenEvent);
	}

	void OnDestroy () {
		EvtBase<EvtDelegate<string>>.Unregister("Advisor.EnableLoadingScreen", OnEnableLoadingScreenEvent);
	}

	void OnEnableLoadingScreenEvent(string loadingScreenName) {		
		target.SetActive(loadingScreens.Contains(loadingScreenName));
	}

}
