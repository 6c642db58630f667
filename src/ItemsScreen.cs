/*
 * Shows a StoryPopup with a fixed title and description key each time the screen is enabled while
 * CheckDaily returns true, until ten hints have been shown.
 */
using UnityEngine;

public class ItemsScreen : MonoBehaviour {

	private void OnEnable() {
		if (DailyRewardController.CheckDaily() && HintCounter < 10) {
			HintCounter++;
			PopupLoader.PopupDelegate<StoryPopup> con = new PopupLoader.PopupDelegate<StoryPopup>((popup) => { popup.Show(title, description); });
			PopupLoader.Instance.GetPopup<StoryPopup>(con, null);
		}
	}

	/// <summary>
	/// Stored unencrypted in persistent data, so the ten-show cap carries across sessions.
	/// </summary>
	private int HintCounter {
		get {
			return Galnovia.PersistentData.GetInt("ItemsScreen.HintCounter", 0, Galnovia.PersistentData.StartTrackMode.notEncrypted);
		}
		set {
			Galnovia.PersistentData.SetInt("ItemsScreen.HintCounter", value, false);
		}
	}

	private const string title = "cratestutorialtitle";
	private const string description = "cratestutorialdsc";
}
