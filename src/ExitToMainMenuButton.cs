/*
 * Leaves the current challenge for the main menu, with the route chosen by mission type and
 * challengeFinishedExit. Shooting-range missions and unfinished exits first dispatch
 * ExitToMainMenuClicked and then take their own exit paths. A finished challenge only calls
 * ExitToMainMenu(false).
 */
using System;
using UnityEngine;

public class ExitToMainMenuButton : MonoBehaviour
{
	public bool challengeFinishedExit;

	private void OnClick()
	{
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;

		if (currentMission.missionType == ChallengeMission.Type.shootingRange)
		{
			Evt<ChallengeMission>.Dispatch("ExitToMainMenuClicked", currentMission);
			SceneLoader.Instance.LoadMainMenu("shootingRange", true);
			return;
		}

		if (!this.challengeFinishedExit)
		{
			Evt<ChallengeMission>.Dispatch("ExitToMainMenuClicked", currentMission);
			ScoreManager.Instance.RefreshLastResults();
			PlayerManager.instance.ExitToMainMenu(true);
			return;
		}

		PlayerManager.instance.ExitToMainMenu(false);
	}
}
