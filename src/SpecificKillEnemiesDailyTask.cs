/*
 * A kill task that counts only kills meeting up to three optional conditions: a headshot, a
 * matching weapon category, and the player's weapon being in zoom mode at kill time. Each
 * condition is ignored unless its flag is set.
 */
using Galnovia;
using UnityHelpers;

public class SpecificKillEnemiesDailyTask : DailyTask
{
	private bool headshotRequired;
	private bool zoomRequired;
	private bool weaponTypeRequired;
	private GearItem.GearItemCategory weaponType;

	public SpecificKillEnemiesDailyTask(int id, TaskReward reward, int enemiesToKill, GearItem.GearItemCategory weaponType, bool weaponTypeRequired, bool headshotRequired, bool zoomRequired)
		: base(id, reward)
	{
		StepsToComplete = enemiesToKill;
		this.headshotRequired = headshotRequired;
		this.zoomRequired = zoomRequired;
		this.weaponTypeRequired = weaponTypeRequired;
		this.weaponType = weaponType;
		// Zoom takes priority in choosing the text, then headshot, then weapon type. With
		// headshotRequired set, text is assigned only for SNIPER_RIFLE. Without it, text is
		// assigned only for SHOTGUN or HEAVY_RIFLE. Other combinations assign no Description here.
		if (zoomRequired)
		{
			if (enemiesToKill > 1)
			{
				Description = string.Format(Localization.Get("dailyTaskZoomKills"), enemiesToKill);
			}
			else
			{
				Description = Localization.Get("dailyTaskZoomKillsSingle");
			}
		}
		else if (headshotRequired)
		{
			if (weaponType == GearItem.GearItemCategory.SNIPER_RIFLE)
			{
				Description = string.Format(Localization.Get("dailyTaskSniperHeadshots"), enemiesToKill);
			}
		}
		else if (weaponType == GearItem.GearItemCategory.SHOTGUN)
		{
			Description = string.Format(Localization.Get("dailyTaskShotgunKills"), enemiesToKill);
		}
		else if (weaponType == GearItem.GearItemCategory.HEAVY_RIFLE)
		{
			Description = string.Format(Localization.Get("dailyTaskHeavyKills"), enemiesToKill);
		}
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			// All settings are part of the key. With Id 4, 10 kills and a SHOTGUN requirement
			// without headshot or zoom, the key is
			// "DailyTask_SpecificKillEnemiesDailyTask410SHOTGUNTrueFalseFalse". The bools render
			// as True or False.
			return "DailyTask_" + string.Concat(GetType().Name, Id, StepsToComplete, weaponType.ToString(), weaponTypeRequired, headshotRequired, zoomRequired);
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "DailyTask_IsClaimed_" + string.Concat(GetType().Name, Id, StepsToComplete, weaponType.ToString(), weaponTypeRequired, headshotRequired, zoomRequired);
		}
	}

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
		// When a weapon type is required, a null weapon fails the check. When zoom is required, a
		// missing PlayerManager or player weapon also fails. So does a weapon that is not in zoom
		// mode.
		if ((!headshotRequired || headshot) && (!weaponTypeRequired || (!(weapon == null) && weapon.category == weaponType)) && (!zoomRequired || (!(MonoSingleton<PlayerManager>.instance == null) && !(MonoSingleton<PlayerManager>.instance.playerWeapon == null) && MonoSingleton<PlayerManager>.instance.playerWeapon.IsInZoomMode)))
		{
			CurrentStep++;
		}
	}
}
