/*
 * Holds an ordered table of ranks, each with an XP threshold and its rewards, and maps an XP total
 * to a rank index. GetRank and GetRemainingValue walk the list and stop at the first threshold not
 * yet reached, so they assume valueRequired rises from rank to rank. The per-rank getters clamp an
 * index past the end to the last rank. They return fixed defaults for an empty list or a negative
 * index. GrantRewardsForAquiredRanks reads the player's XP, then for every rank up to the current
 * one gives each gun reward the player does not yet own, and may equip it.
 */
using UnityEngine;
using System.Collections.Generic;
using Galnovia;


[System.Serializable]
public class RanksDefinition : ScriptableObject
{
	#region data declarations
	/// <summary>
	/// One row of the table: the XP threshold, gun, currency, energy and grenade reward settings,
	/// the texture name for the icon and a localization key for the name.
	/// </summary>
	[System.Serializable]
	public class Rank
	{
	    public int valueRequired;
		public bool equipOnReward = false;
		public WeaponItem gunReward;
		public string textureName = string.Empty;
		public string rankName = "rank 0";
		public int hardCurrencyAdd = 2;
		public bool energyReward = true;
		public bool grenadeReward = true;
	}

	public List<Rank> ranks;
	#endregion //data declarations

	/// <summary>
	/// Returns the highest index whose valueRequired is met, or -1 for an empty list. With
	/// thresholds 0, 100, 250 and value 120 it returns 1. A value below the first threshold still
	/// returns 0, and anything at or past 250 returns 2.
	/// </summary>
	public int GetRank(int value)//get th rank relative to the value
	{
        if (ranks == null || ranks.Count <= 0) return -1;

		int lastIndex = 0;
		for (int i = 0; i < ranks.Count; ++i)
		{
		    if( value >= ranks[i].valueRequired )
		    {
		        lastIndex = i;
		    }
		    else
		    {
			     return lastIndex;
            }
		}
		return lastIndex;
    }

    /// <summary>
    /// An index past the end returns the last rank's threshold.
    /// </summary>
    public int GetXpForRankIndex(int index)
    {
        if (index >= ranks.Count)
        {
            return ranks[ranks.Count - 1].valueRequired;
        }

        return ranks[index].valueRequired;
    }

    /// <summary>
    /// Returns null past the end instead of clamping, unlike the other getters.
    /// </summary>
    public WeaponItem GetGunReward(int index)
    {
        return (index >= ranks.Count) ? null : ranks[index].gunReward;
    }

    /// <summary>
    /// Gives the distance to the next threshold. With thresholds 0, 100, 250 and value 120, the
    /// first unreached threshold is 250, giving 130. Returns 0 once the last threshold is reached
    /// and -1 for an empty list.
    /// </summary>
    public int GetRemainingValue( int value )
    {
        if (ranks == null || ranks.Count <= 0) return -1;

        for (int i = 0; i < ranks.Count; ++i)
        {
            if ( value < ranks[i].valueRequired ) return ranks[i].valueRequired - value;
        }
        return 0;
    }

    /// <summary>
    /// Creates a new root-level object named like "rank-2", adds a UITexture, and asks
    /// TextureLoader to fill it from the ranks bundle at 128 by 128. The caller places or destroys
    /// the returned object.
    /// </summary>
    public GameObject CreateRankIcon(int index)
    {
        if (ranks == null || ranks.Count <= 0 || index < 0) return null;

        GameObject obj = new GameObject("rank-" + index);

        UITexture tex = obj.AddComponent<UITexture>();

        TextureLoader.ActiveInstance.LoadAndSetTexture(tex, ranks[index].textureName, GameConsts.RANKS_BUNDLE_NAME, 128, 128);
        return obj;
    }
	
    public string GetRankName(int index)
    {
        if ( ranks == null || ranks.Count <= 0 || index < 0 )
        {
            return string.Empty;
        }

        if (index >= ranks.Count)
        {
            // rankName is a localization key, so indexes past the end show the last rank's
            // localized name.
            return Localization.Get(ranks[ranks.Count - 1].rankName);
        }

        return Localization.Get(ranks[index].rankName);
    }
    /// <summary>
    /// The getters below share one pattern: an empty list or negative index gives a default (0
    /// currency, true for energy and grenade), and past the end uses the last rank.
    /// </summary>
    public int GetHardCurrency(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return 0;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].hardCurrencyAdd;
        }
        return ranks[pRankIndex].hardCurrencyAdd;
    }
    public bool GetEnergyReward(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return true;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].energyReward;
        }
        return ranks[pRankIndex].energyReward;
    }

    public bool GetGrenadeReward(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return true;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].grenadeReward;
        }
        return ranks[pRankIndex].grenadeReward;
    }

    public void GrantRewardsForAquiredRanks()
    {
        // The owned list is read once, before any gun is granted in this call.
        var ownedItems = EquipmentManager.Instance.GetBoughtWeapons();
        // A -1 from an empty table means the loop below makes no pass.
        int curRank = GetRank(UserPreferences.XpCount);
        for (int i = 0; i <= curRank; i++)
        {
            WeaponItem gun = ranks[i].gunReward;
            if (gun != null)
            {
                bool owns = false;
                // Ownership is matched by itemKey, not by object identity.
                foreach (var item in ownedItems)
                {
                    if (item.itemKey == gun.itemKey)
                    {
                        owns = true;
                        break;
                    }
                }
                if (!owns)
                {
                    PersistentDataAccessors.AddItemFree(gun, 1);
                    WeaponItem secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
                    WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
                    // The gun takes the "weapon" slot if it beats the secondary weapon's power,
                    // otherwise the "pistol" slot if it beats the primary. An empty slot counts as
                    // beaten.
                    if (secondaryWeapon == null || gun.WeaponPower > secondaryWeapon.WeaponPower)
                    {
                        PersistentDataAccessors.EquipItemToSlot("weapon", gun.itemKey);
                    }
                    else if (primaryWeapon == null || gun.WeaponPower > primaryWeapon.WeaponPower)
                    {
                        PersistentDataAccessors.EquipItemToSlot("pistol", gun.itemKey);
                    }
                }
            }
        }
    }
}
