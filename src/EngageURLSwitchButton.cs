/*
 * Button that switches GameAnalytics between debug and live Engage URLs on click, and labels its
 * child UILabelExt in upper case with the mode that results.
 */
using UnityEngine;

public class EngageURLSwitchButton : MonoBehaviour {
	// Use this for initialization
	public void Start () {
		SetLabel(GameAnalytics.IsEngageURLDebug() ? "ENGAGE DEBUG" : "ENGAGE LIVE");
	}

	private void OnClick() {

		if(GameAnalytics.SwitchEngageURLs()) {
			SetLabel("ENGAGE DEBUG");
		}
		else {
			SetLabel("ENGAGE LIVE");
		}
	}

	private void SetLabel(string text) {
		gameObject.GetComponentInChildren<UILabelExt>().text = text.ToUpper();
	}
}
