/*
 * A daily task that counts every "EnemyKilled" event. The weapon and headshot arguments play no
 * part, so any kill counts.
 */
using Galnovia;
using UnityHelpers;

public class KillEnemiesDailyTask : DailyTask
{
	public KillEnemiesDailyTask(int id, TaskReward reward, int enemiesToKill = 1)
		: base(id, reward)
	{
		StepsToComplete = enemiesToKill;
		// The count is always formatted into the text. There is no single-form text for one kill.
		Description = string.Format(Localization.Get("dailyTaskKills"), enemiesToKill);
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

	/// <summary>
	/// The register and unregister calls must pass the same handler and key so that the
	/// subscription is actually removed.
	/// </summary>
	public override void RegisterIncrementEvents()
	{
		Evt<WeaponItem, bool>.Register("EnemyKilled", OnEnemyKilled);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<WeaponItem, bool>.Unregister("EnemyKilled", OnEnemyKilled);
	}

	private void OnEnemyKilled(WeaponItem weapon, bool headshot)
	{
		CurrentStep++;
	}
}
