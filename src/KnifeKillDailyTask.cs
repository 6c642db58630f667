/*
 * A daily task that adds one step for each "KnifeCollider.knifeKill" event. Its description
 * switches to single-form text when one kill or fewer is required.
 */
using Galnovia;

public class KnifeKillDailyTask : DailyTask
{
	public KnifeKillDailyTask(int id, TaskReward reward, int enemiesToKill = 1)
		: base(id, reward)
	{
		StepsToComplete = enemiesToKill;
		// With 3 kills the formatted "dailyTaskKnifeKill" text receives 3. With 1 kill, the plain
		// "dailyTaskKnifeKillSingle" text is used.
		if (enemiesToKill > 1)
		{
			Description = string.Format(Localization.Get("dailyTaskKnifeKill"), enemiesToKill);
		}
		else
		{
			Description = Localization.Get("dailyTaskKnifeKillSingle");
		}
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			// The key combines the type name, Id and required kills, so each configuration keeps
			// separate progress.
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
		Evt.Register("KnifeCollider.knifeKill", OnEnemyKilled);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("KnifeCollider.knifeKill", OnEnemyKilled);
	}

	private void OnEnemyKilled()
	{
		CurrentStep++;
	}
}
