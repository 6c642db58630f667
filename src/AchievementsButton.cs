/*
 * Opens the player achievements tab and dispatches the event that closes the menu hub.
 */
using UnityEngine;

public class AchievementsButton : MonoBehaviour
{
    private void OnClick()
    {
		UIMap.Show("playerAchievementsTab");
		Evt.Dispatch(MenuHubController.CLOSE_HUB_EVENT_NAME);

    }
}
