/*
 * Energy popup that keeps its own GameObject active and shows or hides itself by toggling its
 * direct children. Awake hides them and registers this object as the instance. Show reveals them
 * only if the base Show succeeds, and Hide hides them before calling the base Hide.
 */
using UnityEngine;
using UnityHelpers;

public class MissionNotEnoughEnergyPopup : NotEnoughEnergyPopup {
	bool topBarOldState = false;

	public override bool Show(int energy) {
		if (!base.Show(energy)) {
			return false;
		}

		gameObject.SetActive(true);
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(true);
		}

		return true;
	}

	protected override void Awake() {
		instance = this;
		gameObject.SetActive(true);
		panel = this.GetComponent<UIPanel>();
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(false);
		}
		// The refill price text is set only once here.
		requiredEagles.text = DailyChallengeController.refillPrice.ToString();
	}

	public override void Hide() {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(false);
		}

		base.Hide();
	}
}
