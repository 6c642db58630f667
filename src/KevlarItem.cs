/*
 * Armor gear item whose Health is the upgrade table value at the stored health upgrade level,
 * clamped to the table, or base health when the table is empty; level 5 with 3 entries reads entry
 * 2.
 */
using UnityEngine;

public class KevlarItem : GearItem
{
	public float health;
	public GearItemUpgrade[] upgradesHealth;
    
	public int UpgradeLevel
	{
		get
		{
			return PersistentDataAccessors.IsItemUpgraded(this, GameConsts.UPGRADE_NAME_HEALTH);
		}
	}

	public float Health
	{
		get
		{
			return upgradesHealth.Length > 0 ? upgradesHealth[Mathf.Clamp(UpgradeLevel, 0, upgradesHealth.Length-1)].theValue : health;
		}
	}
}
