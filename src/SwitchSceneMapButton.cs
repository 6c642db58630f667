/*
 * Chooses and loads the next scene for a map button. While the tutorial is unfinished it either
 * opens the arsenal view, if the current challenge mission is the last tutorial mission, or loads
 * the current tutorial mission straight into its scene. Once the tutorial is passed it opens the
 * main menu at viewName. With mapCurrWorld set, viewName is replaced by the view of the current or
 * next mission set. The static method lets other code run the same choice without a button.
 */
using System.Linq;
using UnityHelpers;
using UnityEngine;

public class SwitchSceneMapButton : MonoBehaviour {

	[Tooltip("when this field is checked - 'View Name' is ignored")]
	
	public bool mapCurrWorld = false;
	public string viewName = string.Empty;
	
	void OnClick()
	{
		SwitchScene(mapCurrWorld, viewName);
	}
	
	public static void SwitchScene(bool mapCurrWorld, string viewName)
	{
		if(!TutorialManager.TutorialPassed())
		{
            var mission = MonoSingleton<TutorialManager>.instance.CurrentMission;
            var tutorialSet = MonoSingleton<TutorialManager>.instance.tutorialSet;

            // This only logs; the branch below still runs.
            if (mission == null)
            {
                DDebug.LogError("Tutorial not passed yet but there is no current tutorial mission available");
            }

            if (MonoSingleton<ChallengeBalance>.instance.currentMission == MonoSingleton<TutorialManager>.instance.tutorialMissions.Last())
            {
                viewName = "arsenalUI";
                // worldView is pushed to the UIMap history before the menu loads at the arsenal
                // view.
                UIMap.AddNodeToHistoryStack("worldView");
                SceneLoader.Instance.LoadMainMenu(viewName, true);
            }
            else
            {
                MonoSingleton<ChallengeBalance>.instance.LoadChallenge(mission, tutorialSet);
                if (ScoreManager.Instance != null)
                {
                    ScoreManager.Instance.Reset(false);
                }
                // Checkpoint and level name are saved before the scene load begins.
                UserPreferences.SelectedCheckpointName = mission.CheckpointName;
                UserPreferences.ChallengeMissionLevelName = mission.SceneName;
                Evt.Dispatch("StartedLoadingMission");

                SceneLoader.Instance.LoadScene(mission.SceneName);
            }
			
			return;
		}
		
		if(mapCurrWorld)
		{
			var currMission = MonoSingleton<ChallengeBalance>.instance.currentMission;

            ChallengeMissionSet goToMissionSet = null;

            if (currMission != null) 
            {
                // && binds tighter than ||, so this reads ((boss and finished) or set completed)
                // and a next set exists.
                if ((currMission.missionType == ChallengeMission.Type.boss && currMission.Finished || currMission.missionSet.Completed) && currMission.missionSet.nextMissionSet != null)
                {
                    goToMissionSet = MonoSingleton<ChallengeBalance>.instance.currentMission.missionSet.nextMissionSet;
                }
            }

            // Falls back to the current mission's own set when no move to the next set applies.
            goToMissionSet = goToMissionSet ?? MonoSingleton<ChallengeBalance>.instance.currentMission.missionSet;
            viewName = goToMissionSet.missionViewName;
        }
		
		// Without mapCurrWorld, the viewName given by the caller is used as it is.
		SceneLoader.Instance.LoadMainMenu(viewName, true);
	}
}
