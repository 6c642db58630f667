/*
 * Opens the settings popup, reports it as a new popup, and hides the pause panel that the back
 * button later restores.
 */
using UnityEngine;

public class MissionTopBarSettingsButton : MonoBehaviour {

    public GameObject settings;
    public GamePausedPopup gamePausedPopup;

    private void OnClick()
    {
        settings.SetActive(true);
        Evt<string>.Dispatch("GameAnalytics.NewPopup", "ingameSettings");
        gamePausedPopup.mainPanel.SetActive(false);
    }
}
