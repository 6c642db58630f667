/*
 * A daily task that adds one step for each "PlayerWeapon.WeaponReloaded" event. Its progress and
 * claim keys are built from the type name, Id and required reload count.
 */
using Galnovia;

public class ReloadWeaponDailyTask : DailyTask
{
	public ReloadWeaponDailyTask(int id, TaskReward reward, int reloadsRequired = 1)
		: base(id, reward)
	{
		StepsToComplete = reloadsRequired;
		if (reloadsRequired > 1)
		{
			// The format string receives the reload count, for example 10. A count of 1 or less
			// selects the single-form text instead.
			Description = string.Format(Localization.Get("dailyTaskReloadWeapon"), reloadsRequired);
		}
		else
		{
			Description = Localization.Get("dailyTaskReloadWeaponSingle");
		}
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
		// OnBarrelDestroyed is the handler for the reload event. The same method must be passed to
		// Unregister.
		Evt.Register("PlayerWeapon.WeaponReloaded", OnBarrelDestroyed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("PlayerWeapon.WeaponReloaded", OnBarrelDestroyed);
	}

	private void OnBarrelDestroyed()
	{
		CurrentStep++;
	}
}
