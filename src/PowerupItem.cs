/*
 * Timed powerup gear item whose Duration and UsePrice follow the stored duration upgrade level,
 * clamped to the upgrade table. Duration falls back to the base duration when the table is empty.
 * The item can also play its optional pickup sound through NGUI.
 */
using UnityEngine;

public class PowerupItem : GearItem
{
	public float duration = 10.0f;
	public GearItemUpgrade[] upgradesDuration;
	public AudioClip powerupSound;

    const int baseUsePrice = 1;
    const int UsePricePerLevelIncrease = 1;

    public int GetDurationUpgradeIndex()
    {
        return PersistentDataAccessors.IsItemUpgraded(this, GameConsts.UPGRADE_NAME_DURATION);
    }

	public void PlayPowerupSound()
	{
		if (powerupSound != null)
			NGUITools.PlaySound(powerupSound);
	}

	public int GetDurationUpgradesCount()
	{
		return upgradesDuration.Length;
	}

    public int UsePrice
    {
        get
        {
            // Example: a stored level of 3 with two upgrade entries clamps to 1, so the use price
            // is 2.
            int index = GetDurationUpgradeIndex();
            // Equals 1 plus the clamped level. With an empty upgrade table the clamp range is
            // held at 0..0.
            return baseUsePrice + Mathf.FloorToInt(Mathf.Clamp(index, 0, Mathf.Max(0, upgradesDuration.Length-1)));
        }
    }

	public float Duration
	{
		get
		{
            int index = GetDurationUpgradeIndex();
            // Level 7 with 4 entries reads entry 3, and a negative level reads entry 0.
            return upgradesDuration.Length > 0 ? upgradesDuration[Mathf.Clamp(index, 0, upgradesDuration.Length-1)].theValue : duration;
		}
	}
}
