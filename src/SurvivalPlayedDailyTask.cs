/*
 * A daily task that counts mission starts, not completions, when the current mission's missionType
 * is 0. It listens for "ChallengeStarted" events.
 */
using Galnovia;
using UnityHelpers;

public class SurvivalPlayedDailyTask : DailyTask
{
	public SurvivalPlayedDailyTask(int id, TaskReward reward, int missionsToPlay = 1)
		: base(id, reward)
	{
		StepsToComplete = missionsToPlay;
		// The count is always formatted in. There is no single-form text.
		Description = string.Format(Localization.Get("dailyTaskPlaySurvival"), missionsToPlay);
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			return "DailyTask_" + string.Concat(GetType().Name, Id, StepsToComplete);
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "DailyTask_IsClaimed_" + string.Concat(GetType().Name, Id, StepsToComplete);
		}
	}

	public override void RegisterIncrementEvents()
	{
		Evt.Register("ChallengeStarted", OnMissionStarted);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("ChallengeStarted", OnMissionStarted);
	}

	private void OnMissionStarted()
	{
		// The check reads ChallengeBalance at the time the event fires. The current mission must
		// therefore already be set when "ChallengeStarted" is dispatched.
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == 0)
		{
			CurrentStep++;
		}
	}
}
