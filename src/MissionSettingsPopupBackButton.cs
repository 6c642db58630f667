/*
 * Closes the in-game settings popup. The pause panel is shown at once, and the settings popup is
 * hidden one frame later by a coroutine, which also reports the close.
 */
using System.Collections;
using UnityEngine;

public class MissionSettingsPopupBackButton : MonoBehaviour {

    public GameObject settingsPopup;
    public GamePausedPopup gamePausedPopup;

    private void OnClick()
    {
        NGUITools.SetActive(gamePausedPopup.mainPanel, true);
        // The coroutine is started by its name as a string, so renaming the method breaks this
        // call without any compile error.
        StartCoroutine("delayedDisableSettngsPopup");
    }

    private IEnumerator delayedDisableSettngsPopup()
    {
        yield return new WaitForEndOfFrame();
        NGUITools.SetActive(settingsPopup, false);
        Evt<string>.Dispatch("GameAnalytics.PopupClosed", "ingameSettings");
    }
}
