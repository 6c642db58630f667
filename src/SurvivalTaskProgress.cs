/*
 * Shows the soft currency earned so far in a survival or weapon-trial kill task, refreshed every
 * frame. The object stays active only when the main task is a kill task flagged finishImmediately.
 */
using UnityEngine;

public class SurvivalTaskProgress : MonoBehaviour {

	TaskKill killTask;
	public UIText taskProgress;

	void Start () {
		if (ChallengeBalance.instance.IsInChallengeMode && ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial) {
			killTask = ChallengeBalance.instance.mainTask as TaskKill;
			if (killTask != null && killTask.finishImmediately) {
				return;
			}
		}

		gameObject.SetActive(false);
	}
	
	void Update () {
		UpdateDisplayedTask ();
	}

	private void UpdateDisplayedTask(){
		// Shown value = kills × reward per kill + headshot bonus × headshot count; for example, 5
		// kills at 10 each plus 2 headshots at a bonus of 3 shows 56.
		int softValue = ChallengeBalance.instance.currentSet.survivalRewardForKills;
		if (killTask != null) {

			float headshotBonus = (DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount);

			// Once the task is done, its target amount is used in place of the live count.
			if(killTask.IsDone()){

				taskProgress.text = (killTask.amount*softValue + headshotBonus).ToString();
			}
			else {

				taskProgress.text = (killTask.GetAmount()*softValue + headshotBonus).ToString();
			}
		}
	}
}
