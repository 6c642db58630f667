/*
 * A daily task that adds one step for each "EnemyHeadshotKill" event received between
 * RegisterIncrementEvents and UnregisterIncrementEvents.
 */
using Galnovia;

public class HeadshotsDailyTask : DailyTask
{
	public HeadshotsDailyTask(int id, TaskReward reward, int enemiesToKill = 1)
		: base(id, reward)
	{
		StepsToComplete = enemiesToKill;
		// There is no single-form text here. The count is always formatted into the description,
		// even when it is 1.
		Description = string.Format(Localization.Get("dailyTaskHeadshots"), enemiesToKill);
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			// With Id 2 and 5 kills the key is "DailyTask_HeadshotsDailyTask25".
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
		Evt.Register("EnemyHeadshotKill", OnHeadshot);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("EnemyHeadshotKill", OnHeadshot);
	}

	private void OnHeadshot()
	{
		CurrentStep++;
	}
}
