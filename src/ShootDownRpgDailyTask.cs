/*
 * A daily task that counts destroyed projectiles tagged "RpgMissle". It shares the
 * "PlayerWeapon.projectileDestroyed" event with the grenade task and filters on this tag.
 */
using Galnovia;
using UnityEngine;

public class ShootDownRpgDailyTask : DailyTask
{
	public ShootDownRpgDailyTask(int id, TaskReward reward, int missilesToDestroy = 1)
		: base(id, reward)
	{
		StepsToComplete = missilesToDestroy;
		if (missilesToDestroy > 1)
		{
			// With 4 missiles the formatted text receives 4. A single missile uses the
			// "dailyTaskShootDownRpgSingle" text.
			Description = string.Format(Localization.Get("dailyTaskShootDownRpg"), missilesToDestroy);
		}
		else
		{
			Description = Localization.Get("dailyTaskShootDownRpgSingle");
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
		// The comparison uses this exact spelling, so the tag set on the projectile must be
		// spelled the same way.
		if (projectile.tag == "RpgMissle")
		{
			CurrentStep++;
		}
	}
}
