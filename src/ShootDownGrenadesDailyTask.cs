/*
 * A daily task that counts destroyed projectiles tagged "Grenade". The rocket task subscribes to
 * the same "PlayerWeapon.projectileDestroyed" event, and each task tells projectiles apart by tag
 * alone.
 */
using Galnovia;
using UnityEngine;

public class ShootDownGrenadesDailyTask : DailyTask
{
	public ShootDownGrenadesDailyTask(int id, TaskReward reward, int grenadesToDestroy = 1)
		: base(id, reward)
	{
		StepsToComplete = grenadesToDestroy;
		if (grenadesToDestroy > 1)
		{
			// Counts above one use the numbered text. One or fewer use the single-form text.
			Description = string.Format(Localization.Get("dailyTaskShootDownGrenade"), grenadesToDestroy);
		}
		else
		{
			Description = Localization.Get("dailyTaskShootDownGrenadeSingle");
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
		Evt<GameObject>.Register("PlayerWeapon.projectileDestroyed", OnProjectileDestroyed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<GameObject>.Unregister("PlayerWeapon.projectileDestroyed", OnProjectileDestroyed);
	}

	private void OnProjectileDestroyed(GameObject projectile)
	{
		// The tag must match "Grenade" exactly. A projectile with any other tag, including the
		// rocket tag, leaves the step count unchanged.
		if (projectile.tag == "Grenade")
		{
			CurrentStep++;
		}
	}
}
