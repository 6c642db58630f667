/*
 * Keeps its GameObject active while the tutorial is before beforeStep and enabled is true; once
 * that step is reached or the tutorial is passed the result flips, and Update re-applies it
 * whenever activeSelf disagrees.
 */
using UnityEngine;

/**
 * Enables/disables targeting gameObject depending on tha tutorial manager state
 */
public class EnableOnTutorial : MonoBehaviour {
	public bool enabled = true;
	public TutorialManager.TutorialState beforeStep = TutorialManager.TutorialState.stateTutorialCompleted;
	bool shouldBeEnabled = true;

	void Awake() {
		Detect ();
		EnableDisable ();
	}

	void OnEnable() {
		Detect ();
	}

	private void Detect() {
		if (TutorialManager.TutorialPassed()
			|| TutorialManager.GetCurrentState() >= beforeStep) {
			// With enabled false this works in reverse: hidden before the step, shown from it on.
			shouldBeEnabled = !enabled;
		} else {
			shouldBeEnabled = enabled;
		}
	}

	private void CheckWrongState() {
		if (gameObject.activeSelf != shouldBeEnabled) {
			EnableDisable ();
		}
	}

	private void EnableDisable() {
		gameObject.SetActive (shouldBeEnabled);
	}

	void Update() {
		CheckWrongState ();
	}
}
