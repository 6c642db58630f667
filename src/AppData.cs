/*
 * Builds a text label for where the player is. It uses the scene and UI map view when a view is
 * known, otherwise the current challenge mission's type name, then appends any open popup names,
 * all joined with "->".
 */
using UnityEngine;

public class AppData : MonoBehaviour
{
    private const string VIEW_SEPARATOR = "->";

    public static string GetGameViewName()
    {
        // start with unknown to be explicit;
        // most likely game view name will be replaced.
        string gameViewName = "unknown";

        // attempt to get name from map
        if (UnityHelpers.MonoSingleton<UIMap>.instance)
        {
            gameViewName = UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView;
            if (string.IsNullOrEmpty(gameViewName))
            {
                gameViewName = "unknown";
            }
        }

        // "unknown" marks that no view was found, and it stays as the label if there is also no
        // mission. Example: scene "Main" with view "overview" and one popup "shop" open gives
        // "Main->overview->shop".
        if (gameViewName != "unknown")
        {
            string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            gameViewName = sceneName + VIEW_SEPARATOR + gameViewName;
        }
        else if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance)
        {
            ChallengeMission mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;

            if (mission != null)
            {
                gameViewName = mission.MissionTypeName;
            }
        }

        // append popups to view name
        string[] popups = AbstractPopup.GetCurrentlyDisplayedPopupsNames();
        if (popups.Length > 0)
        {
            gameViewName += VIEW_SEPARATOR + string.Join(VIEW_SEPARATOR, popups);
        }

        return gameViewName;
    }
}
