/*
 * Keeps one long-lived catalogue of gear and weapons, loaded from a collection assigned in the
 * inspector, and answers queries about it using the player's saved purchases, equipped slots and
 * upgrade levels. Awake registers the first instance, keeps it alive across scene loads and
 * refreshes upgrade prices that are out of date; other code reaches it through Instance. The
 * weapon and gear lists are built on first use and then cached. Most selection methods walk that
 * cached list in catalogue order, skip consumables and filter on bought state, tier, category and
 * power. Equipped weapons come from two saved slots: "weapon", which always resolves and falls
 * back to index 0, and "pistol", which may be empty. UseInventoryItem consumes saved stock only
 * when the player accepts the effect, while UseFreeItem applies the same effects without touching
 * stock.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class EquipmentManager : UnityEngine.MonoBehaviour
{
    const string LAST_WEAPON_USED = "last_weapon_used";
    // Store product ids start with this; analytics report them without it.
    public const string INAPP_PREFIX = "mobi.galnovia.gunreloaded.";


    // All Items in the Game (Done in Inspector)
    [SerializeField]
    GearItemCollection allGearsCollection;

    /// <summary>
    /// The first instance to wake. Later copies destroy themselves in Awake, so this keeps pointing
    /// at the original.
    /// </summary>
    static EquipmentManager instance = null;

    [HideInInspector]
    public GearItem itemToShow;

    /// <summary>
    /// Backing caches for AllWeapons and AllGears. They are null until first read, then built once
    /// and reused, so changes made to the collection after that first read are not seen.
    /// </summary>
    List<WeaponItem> _allWeapons = null;
    List<GearItem> _allGears = null;


    /// <summary>
    /// Name of the last weapon used, kept in the persistent store under LAST_WEAPON_USED without
    /// encryption. Reading returns an empty string when nothing was stored, and each assignment
    /// writes and saves at once.
    /// </summary>
    public static string LastWeaponUsed
    {
        get
        {
            return Galnovia.PersistentData.GetString(LAST_WEAPON_USED, string.Empty, Galnovia.PersistentData.StartTrackMode.notEncrypted);
        }

        set
        {
            Galnovia.PersistentData.SetString(LAST_WEAPON_USED, value, false);
            Galnovia.PersistentData.Save();
        }
    }

    public static WeaponItem TrialWeapon
    {
        get; set;
    }

    public static WeaponSkin TrialWeaponSkin
    {
        get;set;
    }


    /// <summary>
    /// Built on first access by filtering the collection down to WeaponItem entries, in collection
    /// order. The indices returned by GetPrimaryWeaponIndex and GetSecondaryWeaponIndex refer to
    /// positions in this list.
    /// </summary>
    List<WeaponItem> AllWeapons
    {
        get
        {
            if (_allWeapons == null)
            {
                _allWeapons = new List<WeaponItem>();
                List<GearItem> allItems = allGearsCollection.items;
                foreach (var gearItem in allItems)
                {
                    var weaponItem = gearItem as WeaponItem;
                    // The as-cast yields null for gear that is not a weapon, and the truth test
                    // drops it.
                    if (weaponItem)
                    {
                        _allWeapons.Add(weaponItem);
                    }
                }
            }

            return _allWeapons;
        }
    }

    List<GearItem> AllGears
    {
        get
        {
            if (_allGears == null)
            {
                // A new list copied from the collection's list, so adding to or removing from it
                // leaves the collection's own list unchanged.
                _allGears = new List<GearItem>(allGearsCollection.items);
            }

            return _allGears;
        }
    }


    /// <summary>
    /// A second manager returns right after destroying its own object, before it touches the caches
    /// or the prices.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // Marked to survive scene loads before it is registered, so one instance serves every
        // scene.
        DontDestroyOnLoad(gameObject);
        instance = this;

        // Only logs. It does not stop the method, and the next line still reads the collection
        // through AllWeapons.
        InternalChecks();

        // Refreshes upgrade prices once at startup, for each catalogued weapon whose prices are
        // reported as not up to date.
        List<WeaponItem> allWeapons = GetAllAvailableWeapons();

        foreach (var weapon in allWeapons)
        {
            if (weapon.AreUpgradesPricesUpdated() == false)
            {
                weapon.UpdateUpgradesPrices();
            }
        }
    }

    /// <summary>
    /// Global accessor. If read before any Awake has run, it logs an error and still returns null,
    /// so callers must cope with a null result.
    /// </summary>
    public static EquipmentManager Instance
    {
        get
        {
            if (instance == null)
            {
                DDebug.LogError("Instance was not created",LogTags.defaultTag);
            }
            return instance;
        }
    }

    void InternalChecks()
    {
        if (allGearsCollection == null)
        {
            DDebug.LogError("AllGears collection is missing in EquipmentManager", LogTags.defaultTag);
        }
    }


    /// <summary>
    /// Writes 1 under the starting weapon's key in the persistent store and equips that weapon into
    /// the "weapon" slot, which GetSecondaryWeaponIndex reads.
    /// </summary>
    public void SetStartingItems()
    {
        //Weapon
        Galnovia.PersistentData.SetInt("uzi", 1);

        //Equipment
        PersistentDataAccessors.EquipItemToSlot("weapon", "uzi");
    }


    /// <summary>
    /// Looks for an unbought, non-consumable weapon whose base power reaches totalPower and returns
    /// the first non-pistol match in catalogue order. Failing that, it returns the unbought weapon
    /// with the highest base power, pistols included. Example: target 50 with a 60 pistol, a 40
    /// rifle and a 55 rifle in that order. The pistol becomes the fallback, the 40 rifle does not
    /// beat it, and the 55 rifle is returned.
    /// </summary>
    public GearItem GetFirstNotUnlockedWeaponWithTotalPower(int totalPower)
    {
        List<WeaponItem> allWeapons = AllWeapons;

        int consideredPower = 0;
        WeaponItem theBeast = null;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            // If we meet target condition we select and exit out of the Loop
            // Else we are seeking the mightiest gun in case if we fail
            if (weapon.weaponBasePower >= totalPower && (weapon.category != GearItem.GearItemCategory.PISTOL))
            {
                return weapon;
            }
            else if (weapon.weaponBasePower > consideredPower)
            {
                consideredPower = weapon.weaponBasePower;
                theBeast = weapon;
            }
        }
        // Reached when every weapon is bought or consumable, or when every unbought one has a base
        // power of 0 or below. The first catalogue weapon is returned, so the list must not be
        // empty.
        if (theBeast == null)
        {
            return allWeapons[0];
        }
        return theBeast;
    }

    /// <summary>
    /// Picks uniformly among unbought, non-consumable weapons of the given tier, leaving out
    /// pistols and sniper rifles. Returns null when none match.
    /// </summary>
    public GearItem GetRandomWeaponWithTier(int tier)
    {
        List<WeaponItem> allWeapons = AllWeapons;

        List<WeaponItem> lockedWeapons = new List<WeaponItem>();

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.tier == tier && (weapon.category != GearItem.GearItemCategory.PISTOL) && weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
            {
                lockedWeapons.Add(weapon);
            }

        }
        // Random.Range with int arguments excludes its upper bound, so the drawn index always lies
        // inside the candidate list.
        if (lockedWeapons.Count > 0)
            return lockedWeapons[UnityEngine.Random.Range(0, lockedWeapons.Count)];

        return null;
    }

    /// <summary>
    /// Same selection as the one-argument overload, but limited to exactly one category, so pistols
    /// and sniper rifles can be requested here.
    /// </summary>
    public GearItem GetRandomWeaponWithTier(int tier, GearItem.GearItemCategory category)
    {
        List<WeaponItem> allWeapons = AllWeapons;

        List<WeaponItem> lockedWeapons = new List<WeaponItem>();

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.tier == tier && weapon.category == category)
            {
                lockedWeapons.Add(weapon);
            }

        }
        if(lockedWeapons.Count>0)
            return lockedWeapons[UnityEngine.Random.Range(0, lockedWeapons.Count)];

        return null;
    }

    /// <summary>
    /// Returns the unbought, non-consumable weapon of the given category with the lowest base power
    /// that still reaches totalPower. On ties the earlier catalogue entry wins because the
    /// comparison is strict. Null means no such weapon exists.
    /// </summary>
    public GearItem GetWeakestWithTotalPower(int totalPower, GearItem.GearItemCategory category)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        WeaponItem theBeast = null;
        int lowestPower = int.MaxValue;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.weaponBasePower >= totalPower && weapon.weaponBasePower < lowestPower && weapon.category == category)
            {
                theBeast = weapon;
                lowestPower = weapon.weaponBasePower;
            }
        }
        return theBeast;
    }

    /// <summary>
    /// Draws a crate reward from unbought, non-consumable weapons whose base power reaches
    /// totalPower. The default of 0 admits every such weapon whose base power is not negative.
    /// Returns null when nothing is left to give.
    /// </summary>
    public GearItem GetRandomWeaponForCrate(int totalPower = 0)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        List<WeaponItem> locked = new List<WeaponItem>();

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.weaponBasePower >= totalPower)
            {
                locked.Add(weapon);
            }
        }

        if (locked.Count == 0)
        {
            return null;
        }

        // Sorted ascending by maximum power, so a weapon's position, and with it the weight below,
        // ranks the candidates from weakest to strongest.
        locked = locked.OrderBy((x) => x.MaxWeaponPower).ToList();

        // With n candidates, each weight is (2n - 2i) squared, so the first (weakest) weapon gets
        // the largest weight and the last the smallest. Example with n = 3: 6*6 = 36, 4*4 = 16 and
        // 2*2 = 4, so the weakest weapon carries nine times the weight of the strongest.
        int[] weight = new int[locked.Count];
        for (int i = 0; i < weight.Length; i++)
        {
            weight[i] = (int)(weight.Length * 2.0f - i * 2.0f);
            weight[i] *= weight[i];
        }

        // The helper's result is used directly as an index into the sorted list, so it must lie
        // between 0 and n - 1.
        return locked[RewardsController.GetRandomReward(weight)];
    }


    /// <summary>
    /// Chooses a weapon for the given tier in three stages. First, the strongest non-pistol weapon
    /// of that tier that is owned or consumable. Otherwise, the first unbought non-consumable
    /// weapon of that tier in catalogue order, of any category. Otherwise, the first catalogue
    /// weapon.
    /// </summary>
    public GearItem GetWeaponForSpecOpsWithTier(int tier)
    {
        int strongestPower = 0;
        GearItem strongest = null;
        var allWeapons = AllWeapons;
        foreach (var it in allWeapons)
        {
            // The first pass looks only at consumable or already bought weapons. It keeps the
            // highest WeaponPower within the tier.
            if (it.consumable || PersistentDataAccessors.ItemIsBought(it))
            {
                WeaponItem weapon = it;

                if (weapon.tier == tier && weapon.WeaponPower > strongestPower && it.category != GearItem.GearItemCategory.PISTOL)
                {
                    strongestPower = weapon.weaponBasePower;
                    strongest = weapon;
                }
            }
        }

        if (strongest != null)
            return strongest;


        // Runs only when the first pass found nothing. Pistols are not excluded here, and the
        // first tier match is returned at once.
        foreach (var it in allWeapons)
        {
            if (!it.consumable && PersistentDataAccessors.ItemIsBought(it) == false)
            {
                WeaponItem weapon = it;
                if (weapon.tier == tier)
                    return weapon;
            }
        }

        return allWeapons[0];
    }


    /// <summary>
    /// The list from GetEquippedWeapons always holds the "weapon" slot entry, so Min never sees an
    /// empty sequence. When both slots are filled, the lower tier wins.
    /// </summary>
    public int GetLowestEquippedWeaponTier()
    {
        List<WeaponItem> equippedWeapons = GetEquippedWeapons();
        return equippedWeapons.Min(x => x.tier);
    }


    /// <summary>
    /// Resolves the "pistol" slot to an index into AllWeapons. An empty slot gives -1. A saved name
    /// that matches no catalogued weapon gives -1 with a logged error. Otherwise the result is the
    /// first index whose itemKey equals the name.
    /// </summary>
    public int GetPrimaryWeaponIndex()
    {
        List<WeaponItem> all = AllWeapons;

        string primaryWeaponName = PersistentDataAccessors.GetEquippedItemInSlot("pistol");
        int Result = 0;

        if (string.IsNullOrEmpty(primaryWeaponName))
        {
            Result = -1;
        }
        else
        {
            for (Result = 0; Result < all.Count; Result++)
            {
                if (all[Result].itemKey == primaryWeaponName)
                {
                    break;
                }
            }
        }

        // When no key matched, the loop left Result equal to all.Count, which lands here. The -1
        // from an empty slot is below all.Count and passes through unchanged.
        if (Result >= all.Count)
        {
            DDebug.LogError("Wrong weapon name", LogTags.defaultTag);
            return -1;
        }

        return Result;
    }

    /// <summary>
    /// Returns null whenever the "pistol" slot is empty or holds an unknown name, so callers of
    /// this method check for null.
    /// </summary>
    public WeaponItem GetPrimaryWeapon()
    {
        int index = GetPrimaryWeaponIndex();
        if (index < 0)
            return null;
        return AllWeapons[index];
    }


    /// <summary>
    /// Uses 0 as the power of an empty "pistol" slot, so the comparison methods below treat a
    /// missing weapon as the weakest.
    /// </summary>
    public int GetPrimaryWeaponPower()
    {
        WeaponItem weapon = GetPrimaryWeapon();
        if (weapon != null)
        {
            return weapon.WeaponPower;
        }
        return 0;
    }


    /// <summary>
    /// True only when the named stat's next upgrade exists, no delivery for that stat is pending,
    /// and its price fits within the player's soft currency. The saved upgrade level plus one
    /// indexes the next entry of that stat's upgrade array. For example, a saved level of 2 checks
    /// entry 3, which needs at least four entries. Unknown stat names and fully upgraded stats give
    /// false.
    /// </summary>
    public bool HasMoneyForWeaponUpgrade(WeaponItem weapon, string statName)
    {
        if (weapon == null)
            return false;

        if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, statName))
            return false;

        int upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, statName) + 1;

        if (statName == "accuracy")
        {
            if (upgradeLevel <= weapon.UpgradesAccuracy.Length - 1)
            {
                return weapon.UpgradesAccuracy[upgradeLevel].Price <= UserPreferences.SoftCurrency;
            }
        }
        else
            if (statName == "fireRate")
            {
                if (upgradeLevel <= weapon.UpgradesFireRate.Length - 1)
                {
                    return weapon.UpgradesFireRate[upgradeLevel].Price <= UserPreferences.SoftCurrency;
                }
            }
            else
                if (statName == "clipCapacity")
                {
                    if (upgradeLevel <= weapon.UpgradesClipCapacity.Length - 1)
                    {
                        return weapon.UpgradesClipCapacity[upgradeLevel].Price <= UserPreferences.SoftCurrency;
                    }
                }
                else
                    if (statName == "cooldown")
                    {
                        if (upgradeLevel <= weapon.UpgradesCooldown.Length - 1)
                        {
                            return weapon.UpgradesCooldown[upgradeLevel].Price <= UserPreferences.SoftCurrency;
                        }
                    }
                    else
                        if (statName == "zoom")
                        {
                            if (upgradeLevel <= weapon.UpgradesZoom.Length - 1)
                            {
                                return weapon.UpgradesZoom[upgradeLevel].Price <= UserPreferences.SoftCurrency;
                            }
                        }

        return false;
    }    
    
    /// <summary>
    /// Tells whether any single next upgrade is affordable by finding the cheapest one still
    /// available. It checks accuracy, clip capacity, cooldown and either zoom or fire rate, and
    /// leaves out stats that are maxed out or awaiting delivery. Example: next accuracy 300, next
    /// clip capacity 150, cooldown maxed and fire rate pending give a minimum of 150, so a balance
    /// of 150 is enough.
    /// </summary>
    public bool HasMoneyForWeaponUpgrade(WeaponItem weapon)
    {
        if (weapon == null || weapon.CouldBeUpgraded == false)
            return false;

        // Starts at int.MaxValue so the first available price always replaces it. If no upgrade is
        // available, it stays there, and the final test then needs a balance of int.MaxValue.
        int minimumCost = Int32.MaxValue;

        int upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, "accuracy") + 1;
        if (upgradeLevel <= weapon.UpgradesAccuracy.Length - 1)
        {
            if(PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "accuracy") == false)
                minimumCost = weapon.UpgradesAccuracy[upgradeLevel].Price;
        }

        upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, "clipCapacity") + 1;
        if (upgradeLevel <= weapon.UpgradesClipCapacity.Length - 1)
        {
            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "clipCapacity") == false)
                minimumCost = Mathf.Min(minimumCost,weapon.UpgradesClipCapacity[upgradeLevel].Price);
        }
        upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, "cooldown") + 1;
        if (upgradeLevel <= weapon.UpgradesCooldown.Length - 1)
        {
            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "cooldown") == false)
                minimumCost = Mathf.Min(minimumCost, weapon.UpgradesCooldown[upgradeLevel].Price);
        }
        // Zoom and fire rate exclude each other here. A weapon with zoom upgrades has its fire
        // rate ignored, and one without has its zoom ignored.
        if (weapon.HasZoomUpgrades)
        {
            upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, "zoom") + 1;
            if (upgradeLevel <= weapon.UpgradesZoom.Length - 1)
            {
                if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "zoom") == false)
                    minimumCost = Mathf.Min(minimumCost, weapon.UpgradesZoom[upgradeLevel].Price);
            }
        }
        else
        {
            upgradeLevel = PersistentDataAccessors.IsItemUpgraded(weapon, "fireRate") + 1;
            if (upgradeLevel <= weapon.UpgradesFireRate.Length - 1)
            {
                if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "fireRate") == false)
                    minimumCost = Mathf.Min(minimumCost, weapon.UpgradesFireRate[upgradeLevel].Price);
            }

        }

        return minimumCost <= UserPreferences.SoftCurrency;
    }

    /// <summary>
    /// Resolves the "weapon" slot to an index into AllWeapons the same way as
    /// GetPrimaryWeaponIndex, but falls back to 0 instead of -1. This covers both an empty slot
    /// and, after logging, an unknown name, so the result is a valid index whenever AllWeapons is
    /// not empty.
    /// </summary>
    public int GetSecondaryWeaponIndex()
    {
        List<WeaponItem> all = AllWeapons;

        string secondaryWeaponName = PersistentDataAccessors.GetEquippedItemInSlot("weapon");
        int Result = 0;

        if (string.IsNullOrEmpty(secondaryWeaponName))
        {
            //Не определено secondary используем starting secondary
            Result = 0;
        }
        else
        {
            for (Result = 0; Result < all.Count; Result++)
            {
                if (all[Result].itemKey == secondaryWeaponName)
                {
                    break;
                }
            }
        }

        if (Result >= all.Count)
        {
            DDebug.LogError("Wrong weapon name", LogTags.defaultTag);
            return 0;
        }


        return Result;
    }

    /// <summary>
    /// Never null while the catalogue has weapons, since the index falls back to the first one.
    /// With an empty catalogue the list indexer throws.
    /// </summary>
    public WeaponItem GetSecondaryWeapon()
    {
        int index = GetSecondaryWeaponIndex();
        return AllWeapons[index];
    }


    /// <summary>
    /// Highest current WeaponPower among bought weapons, or 0 when none are bought.
    /// </summary>
    public int GetBestWeaponPower()
    {
        int weapPower = 0;

        List<GearItem> boughtWeapons = GetBoughtWeapons();

        foreach (var weaponItem in boughtWeapons)
        {
            WeaponItem weapon = weaponItem as WeaponItem;
            if (weapon.WeaponPower > weapPower)
            {
                weapPower = weapon.WeaponPower;
            }
        }
        return weapPower;
    }

    /// <summary>
    /// Like the overload above, but counts only bought weapons of the given tier. Returns 0 when
    /// that tier has none.
    /// </summary>
    public int GetBestWeaponPower(int tier)
    {
        int weapPower = 0;

        List<GearItem> boughtWeapons = GetBoughtWeapons();

        foreach (var weaponItem in boughtWeapons)
        {
            WeaponItem weapon = weaponItem as WeaponItem;

            if (weapon.tier != tier)
                continue;

            if (weapon.WeaponPower > weapPower)
            {
                weapPower = weapon.WeaponPower;
            }
        }
        return weapPower;
    }

    /// <summary>
    /// Relies on GetSecondaryWeapon never returning null, so no null check is made.
    /// </summary>
    public bool IsUpgradingSecondaryWeaponPossible()
    {
        WeaponItem secondaryWeapon = GetSecondaryWeapon();
        return secondaryWeapon.CouldBeUpgraded;
    }

    /// <summary>
    /// The null branch does not arise while the catalogue has weapons, because GetSecondaryWeapon
    /// falls back to index 0.
    /// </summary>
    public int GetSecondaryWeaponPower()
    {
        WeaponItem weapon = GetSecondaryWeapon();
        if (weapon != null)
        {
            return weapon.WeaponPower;
        }
        return 0;
    }

    public int GetBestEquippedWeaponPower()
    {
        int pwr = GetSecondaryWeaponPower();
        int pwr2 = GetPrimaryWeaponPower();
        if (pwr > pwr2)
            return pwr;
        else
            return pwr2;
    }

    /// <summary>
    /// A sniper rifle in either slot counts as 0. An empty "pistol" slot is also 0 through
    /// GetPrimaryWeaponPower, and the null check stops the category test from reading a missing
    /// weapon. With two snipers equipped the result is 0.
    /// </summary>
    public int GetBestEquippedWeaponPowerButNotSniper()
    {
        int result = GetSecondaryWeaponPower();
        int result2 = GetPrimaryWeaponPower();

        if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            result = 0;
        }

        if (GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            result2 = 0;
        }

        return result > result2 ? result : result2;
    }

    /// <summary>
    /// Adds a tier filter: a slot scores 0 unless its weapon is not a sniper rifle and belongs to
    /// the requested tier. Example: for tier 2, with a tier-2 rifle of power 40 in "weapon" and a
    /// tier-3 rifle of power 70 in "pistol", the result is 40.
    /// </summary>
    public int GetBestEquippedWeaponPowerButNotSniperForTier(int tier)
    {
        int result = GetSecondaryWeaponPower();
        int result2 = GetPrimaryWeaponPower();

        if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE || GetSecondaryWeapon().tier!=tier)
        {
            result = 0;
        }

        if (GetPrimaryWeapon() == null || GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE || GetPrimaryWeapon().tier != tier)
        {
            result2 = 0;
        }

        return result > result2 ? result : result2;
    }

    /// <summary>
    /// Prefers non-sniper weapons, but still gives a sniper's power when both slots hold sniper
    /// rifles. Both slots snipers gives the higher power of the two. Only the "weapon" slot a
    /// sniper gives the "pistol" slot's power, which is 0 when that slot is empty. Only the
    /// "pistol" slot a sniper gives the "weapon" slot's power. No snipers gives the higher of the
    /// two.
    /// </summary>
    public int GetBestEquippedWeaponForSurvival()
    {
        int secondaryPower = GetSecondaryWeaponPower();
        int primaryPower = GetPrimaryWeaponPower();

        if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            if(GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
                return Mathf.Max(primaryPower, secondaryPower);
            else
                return primaryPower;

        }
        else
        {
            if (GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
                return secondaryPower;
            else
                return Mathf.Max(primaryPower, secondaryPower);

        }
    }

    /// <summary>
    /// Tier of the "weapon" slot weapon. The 0 branch is a guard only, since that weapon resolves
    /// to a catalogue entry.
    /// </summary>
    public int GetWeaponTier()
    {
        WeaponItem weapon = GetSecondaryWeapon();
        return weapon != null ? weapon.tier : 0;
    }

    /// <summary>
    /// Returns the cached list itself rather than a copy, so any change a caller makes to it alters
    /// what every other method here sees.
    /// </summary>
    public List<WeaponItem> GetAllAvailableWeapons()
    {
        return AllWeapons;
    }

    /// <summary>
    /// Looks a weapon up by itemKey. When the key is null, empty or unknown, it logs an error and
    /// falls back to the "weapon" slot weapon, so the result is never null while the catalogue has
    /// weapons.
    /// </summary>
    public WeaponItem GetWeaponByItemKey(string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            WeaponItem weapon = GetAllAvailableWeapons().FirstOrDefault(x => x.itemKey == key);
            if (weapon != null)
                return weapon;

            Debug.LogError("Weapon with item key: " + key + " was not found in all available weapon, returned current secondary weapon");
            return GetSecondaryWeapon();
        }

        Debug.LogError("Last weapon used is null or em, returning secondary weapon");
        return GetSecondaryWeapon();
    }

    /// <summary>
    /// Builds a new list on every call, in catalogue order, with every sniper rifle whether bought,
    /// unbought or consumable.
    /// </summary>
    public List<WeaponItem> GetAllSnipers()
    {
        return AllWeapons.Where(x => x.category == GearItem.GearItemCategory.SNIPER_RIFLE).ToList();
    }

    /// <summary>
    /// Like GetAllAvailableWeapons, this hands out the cached list itself, so callers share it and
    /// can change it.
    /// </summary>
    public List<GearItem> GetAllAvailableGears()
    {
        return AllGears;
    }

    /// <summary>
    /// Bought weapons in catalogue order, typed as GearItem. Consumables are included whenever the
    /// saved data marks them bought.
    /// </summary>
    public List<GearItem> GetBoughtWeapons()
    {
        List<WeaponItem> allWeapons = AllWeapons;
        List<GearItem> boughtWeapons = new List<GearItem>();

        foreach (var item in allWeapons)
        {
            if (item is WeaponItem && PersistentDataAccessors.ItemIsBought(item))
            {
                boughtWeapons.Add(item);
            }
        }
        return boughtWeapons;
    }

    /// <summary>
    /// Every catalogued weapon missing from the bought list, consumables included, in catalogue
    /// order.
    /// </summary>
    public List<GearItem> GetWeaponsNotBoughtYet()
    {
        List<WeaponItem> allWeapons = AllWeapons;
        List<GearItem> boughtWeapons = GetBoughtWeapons();
        List<GearItem> notBought = new List<GearItem>();

        int size = allWeapons.Count;
        for (int i = 0; i < size; i++)
        {
            GearItem item = allWeapons[i];
            if (item is WeaponItem && !boughtWeapons.Contains(item))
            {
                notBought.Add(item);
            }
        }

        return notBought;
    }


    /// <summary>
    /// Returns unbought weapons whose base power exceeds the highest current power among bought
    /// weapons, filtered by currency. With both flags set everything is kept, forGold keeps
    /// soft-currency weapons, and forEagles keeps the rest. With both flags false an empty list is
    /// returned at once.
    /// </summary>
    public List<GearItem> GetWeaponsBetterThanUserOwns(bool forGold = true, bool forEagles = true)
    {
        if (!forGold && !forEagles)
            return new List<GearItem>();

        List<GearItem> weaponsUserNotOwn = GetWeaponsNotBoughtYet();

        // Compares each unbought weapon's base power against a bought weapon's current
        // WeaponPower, so raising the owned weapons' power can shrink this list.
        int levelUserOwns = GetBestWeaponPower();

        bool both = forGold && forEagles;

        List<GearItem> commulativeList = new List<GearItem>();

        int size = weaponsUserNotOwn.Count;
        for (int i = 0; i < size; i++)
        {
            GearItem item = weaponsUserNotOwn[i];
            if ((item as WeaponItem).weaponBasePower > levelUserOwns)
            {
                if (both || ((item.CurrencyTypeIsSoft && forGold) || (!item.CurrencyTypeIsSoft && forEagles)))
                {
                    commulativeList.Add(item);
                }
            }
        }



        // Sorted ascending by price only when more than two weapons qualify, so lists of one or
        // two keep catalogue order.
        if (commulativeList.Count > 2)
        {
            commulativeList.Sort((a, b) => a.Price < b.Price ? -1 : 1);
        }


        return commulativeList;
    }

    /// <summary>
    /// The "weapon" slot weapon always comes first, followed by the "pistol" slot weapon when that
    /// slot resolves to one.
    /// </summary>
    public List<WeaponItem> GetEquippedWeapons()
    {
        WeaponItem primary = GetSecondaryWeapon();
        WeaponItem secondary = GetPrimaryWeapon();
        List<WeaponItem> equippedWeapons = new List<WeaponItem>() { primary };

        if (secondary != null)
            equippedWeapons.Add(secondary);

        return equippedWeapons;
    }

    public int GetInventoryItemCount(GearItem item)
    {
        return PersistentDataAccessors.AmountOfItem(item);
    }

    /// <summary>
    /// Uses one owned unit of a powerup from inventory. Each branch checks that saved stock is
    /// above zero and asks a player component to apply the effect. It consumes a unit only when
    /// that call reports success, so a refused effect costs nothing. An item of a type not listed
    /// here does nothing.
    /// </summary>
    public void UseInventoryItem(GearItem item)
    {
        if (item == null)
        {
            DDebug.LogError("Null reference", LogTags.defaultTag);
            return;
        }

        // May be null, so each branch checks it before recording the powerup use.
        ScoreManager scoreManager = ScoreManager.Instance;

        var medikit = item as MedikitItem;
        if (medikit != null)
        {
            DDebug.Log("Use Medikit", LogTags.defaultTag);

            int amount = PersistentDataAccessors.AmountOfItem(item);
            if (amount > 0)
            {
                // The player is found by its "Player" tag on every use, so a tagged object with
                // the needed component must be in the scene.
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                PlayerHealth playerHealth = playerGO.GetComponent<PlayerHealth>();
                // The medikit is used only while Health is below 1. The unit is consumed and the
                // activation event sent before health is restored.
                if (playerHealth.Health < 1f)
                {
                    DDebug.Log("Small Medikit - CONSUMED", LogTags.defaultTag);

                    PersistentDataAccessors.ConsumeItem(item);

                    Evt<GearItem>.Dispatch("activateBonus", item);
                    {
                        playerHealth.RestoreHealth(medikit.restorePercent);
                        if (scoreManager != null)
                        {
                            scoreManager.UsedPowerupMedikit();
                        }
                        UserPreferences.LifeTimeMedkits++;
                    }
                }
            }
            return;
        }

        var grenade = item as GrenadeItem;
        if (grenade != null)
        {
            DDebug.Log("Use Grenade", LogTags.defaultTag);

            // The && short-circuits, so ThrowGrenade runs only when a grenade is in stock. Its
            // true result is what gates consumption and the lifetime counter.
            if (PersistentDataAccessors.AmountOfItem(item) > 0 && GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerWeapon>().ThrowGrenade())
            {
                PersistentDataAccessors.ConsumeItem(item);

                UserPreferences.LifeTimeGrenade++;
            }
        }

        var awesomeAmmo = item as AwesomeAmmoItem;
        if (awesomeAmmo != null)
        {
            DDebug.Log("Use Awesome Ammo", LogTags.defaultTag);

            int amount = PersistentDataAccessors.AmountOfItem(item);
            if (amount > 0)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                PlayerWeapon playerWeapon = playerGO.GetComponent<PlayerWeapon>();
                // ApplyAwesomeAmmo both decides and applies. A false result leaves stock
                // unchanged.
                if (playerWeapon.ApplyAwesomeAmmo(awesomeAmmo))
                {
                    PersistentDataAccessors.ConsumeItem(item);

                    DDebug.Log("Awesome Ammo - CONSUMED", LogTags.defaultTag);

                    {
                        if (scoreManager != null)
                        {
                            scoreManager.UsedPowerupAswsomeAmmo();
                        }
                    }
                }
            }
            return;
        }

        var megaClip = item as MegaClipItem;
        if (megaClip != null)
        {
            DDebug.Log("Use Mega Clip", LogTags.defaultTag);

            int amount = PersistentDataAccessors.AmountOfItem(item);
            if (amount > 0)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                PlayerWeapon playerWeapon = playerGO.GetComponent<PlayerWeapon>();
                if (playerWeapon.ApplyMegaClip(megaClip))
                {
                    PersistentDataAccessors.ConsumeItem(item);

                    DDebug.Log("Mega Clip - CONSUMED", LogTags.defaultTag);

                    {
                        if (scoreManager != null)
                            scoreManager.UsedPowerupMegaClip();
                    }

                }
            }
            return;
        }

        var dieHard = item as DieHardItem;
        if (dieHard != null)
        {
            DDebug.Log("Use Die Hard Powerup", LogTags.defaultTag);

            int amount = PersistentDataAccessors.AmountOfItem(item);
            if (amount > 0)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                PlayerHealth playerHealth = playerGO.GetComponent<PlayerHealth>();
                if (playerHealth.ApplyDieHard(dieHard))
                {
                    PersistentDataAccessors.ConsumeItem(item);

                    DDebug.Log("Die Hard - CONSUMED", LogTags.defaultTag);
                    {
                        if (scoreManager != null)
                            scoreManager.UsedPowerupDieHard();
                    }

                }
            }
            return;
        }

        var bulletTime = item as BulletTimeItem;
        if (bulletTime != null)
        {
            DDebug.Log("Use Bullet Time Powerup", LogTags.defaultTag);

            int amount = PersistentDataAccessors.AmountOfItem(item);
            if (amount > 0)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                PlayerWeapon playerWeapon = playerGO.GetComponent<PlayerWeapon>();
                if (playerWeapon.UseAdrenaline(bulletTime))
                {
                    PersistentDataAccessors.ConsumeItem(item);

                    DDebug.Log("Bullet Time - CONSUMED", LogTags.defaultTag);

                    {
                        if (scoreManager != null)
                            scoreManager.UsedPowerupSlowMotion();
                        UserPreferences.LifeTimeAdrenaline++;
                    }
                }
            }
            return;
        }

    }

    /// <summary>
    /// Applies the same effects as UseInventoryItem without checking or consuming stock. After a
    /// successful apply it dispatches an activation event specific to the item type.
    /// </summary>
    public void UseFreeItem(GearItem item)
    {
        if (item == null)
        {
            DDebug.LogError("Null reference", LogTags.defaultTag);
            return;
        }

        ScoreManager scoreManager = ScoreManager.Instance;

        var medikit = item as MedikitItem;
        if (medikit != null)
        {
            var amount = medikit.restorePercent;

            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            PlayerHealth playerHealth = playerGO.GetComponent<PlayerHealth>();

            // Heals only while Health is below 100. Otherwise nothing is restored, recorded or
            // dispatched.
            if (playerHealth.Health < 100)
            {
                DDebug.Log("Small Medikit - CONSUMED FREE", LogTags.defaultTag);

                playerHealth.RestoreHealth(amount);
                if (scoreManager != null)
                {
                    scoreManager.UsedPowerupMedikit();
                }

                Evt.Dispatch("activate_medkit");
            }
            
            return;
        }

        var awesomeAmmo = item as AwesomeAmmoItem;
        if (awesomeAmmo != null)
        {
            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            PlayerWeapon playerWeapon = playerGO.GetComponent<PlayerWeapon>();
            if (playerWeapon.ApplyAwesomeAmmo(awesomeAmmo))
            {
                DDebug.Log("Awesome Ammo - CONSUMED FREE", LogTags.defaultTag);

                if (scoreManager != null)
                {
                    scoreManager.UsedPowerupAswsomeAmmo();
                }
                Evt.Dispatch("activate_doubleDamage");
            }
            return;
        }

        var megaClip = item as MegaClipItem;
        if (megaClip != null)
        {

            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            PlayerWeapon playerWeapon = playerGO.GetComponent<PlayerWeapon>();
            if (playerWeapon.ApplyMegaClip(megaClip))
            {
                DDebug.Log("Mega Clip - CONSUMED FREE", LogTags.defaultTag);

                if (scoreManager != null)
                    scoreManager.UsedPowerupMegaClip();
                Evt.Dispatch("activate_unlimitedAmmo");
            }
            return;
        }

        var dieHard = item as DieHardItem;
        if (dieHard != null)
        {

            GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
            PlayerHealth playerHealth = playerGO.GetComponent<PlayerHealth>();
            if (playerHealth.ApplyDieHard(dieHard))
            {
                DDebug.Log("Die Hard - CONSUMED FREE", LogTags.defaultTag);

                if (scoreManager != null)
                    scoreManager.UsedPowerupDieHard();
                Evt.Dispatch("activate_immortality");
            }
            return;
        }

        var bulletTime = item as BulletTimeItem;
        if (bulletTime != null)
        {
            // Bullet time goes through the PlayerManager singleton, not the tagged player's
            // PlayerWeapon as in UseInventoryItem.
            PlayerManager player = PlayerManager.instance;
            if (player.ApplyBulletTime(bulletTime))
            {
                DDebug.Log("Bullet Time - CONSUMED FREE", LogTags.defaultTag);

                if (scoreManager != null)
                    scoreManager.UsedPowerupSlowMotion();
                Evt.Dispatch("activate_bulletTime");
            }
            return;
        }

    }

    /// <summary>
    /// Lowest base power among unbought, non-consumable, non-pistol weapons that reach totalPower,
    /// or null when none do. Unlike GetFirstNotUnlockedWeaponWithTotalPower, it scans the whole
    /// list and has no fallback.
    /// </summary>
    public GearItem GetWeakestLockedWeaponWithTotalPower(int totalPower)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        int weakestPower = Int32.MaxValue;
        WeaponItem weakest = null;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.weaponBasePower >= totalPower
                && weapon.category != GearItem.GearItemCategory.PISTOL
                && weapon.weaponBasePower < weakestPower)
            {
                weakest = weapon;
                weakestPower = weapon.weaponBasePower;
            }
        }
        return weakest;
    }

    /// <summary>
    /// Same search as the method above, limited to sniper rifles instead of excluding pistols.
    /// </summary>
    public GearItem GetWeakestLockedSniperRifleWithTotalPower(int totalPower)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        int weakestPower = Int32.MaxValue;
        WeaponItem weakest = null;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.weaponBasePower >= totalPower
                && weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE
                && weapon.weaponBasePower < weakestPower)
            {
                weakest = weapon;
                weakestPower = weapon.weaponBasePower;
            }
        }
        return weakest;
    }

    /// <summary>
    /// Like GetWeakestLockedSniperRifleWithTotalPower, but compares and ranks by MaxWeaponPower. A
    /// sniper whose base power is below totalPower still qualifies if its maximum power reaches it.
    /// </summary>
    public GearItem GetWeakestLockedSniperRifleWithMaxTotalPower(int totalPower)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        int weakestPower = Int32.MaxValue;
        WeaponItem weakest = null;

        foreach (var weapon in allWeapons)
        {

            if (weapon.consumable)
                continue;

            if (PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.MaxWeaponPower >= totalPower
                && weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE
                && weapon.MaxWeaponPower < weakestPower)
            {
                weakest = weapon;
                weakestPower = weapon.MaxWeaponPower;
            }
        }
        return weakest;
    }

    /// <summary>
    /// Returns the bought sniper rifle with the highest current WeaponPower among those reaching
    /// totalPower, keeping the earliest on ties. Null when none qualifies.
    /// </summary>
    public GearItem GetFirstUnlockedSniperRifleWithTotalPower(int totalPower)
    {
        List<WeaponItem> allWeapons = AllWeapons;
        int strongestPower = 0;
        WeaponItem strongest = null;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (!PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.WeaponPower >= totalPower
                && weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE
                && weapon.WeaponPower > strongestPower)
            {
                strongest = weapon;
                strongestPower = weapon.WeaponPower;
            }
        }
        return strongest;
    }

    /// <summary>
    /// Bought sniper rifle with the highest MaxWeaponPower, keeping the earliest on ties. Null when
    /// no sniper rifle is bought.
    /// </summary>
    public WeaponItem BestUnlockedSniperRifle()
    {
        List<WeaponItem> allWeapons = AllWeapons;
        int strongestPower = 0;
        WeaponItem strongest = null;

        foreach (var weapon in allWeapons)
        {
            if (weapon.consumable)
                continue;

            if (!PersistentDataAccessors.ItemIsBought(weapon))
                continue;

            if (weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE
                && weapon.MaxWeaponPower > strongestPower)
            {
                strongest = weapon;
                strongestPower = weapon.MaxWeaponPower;
            }
        }
        return strongest;
    }

    /// <summary>
    /// Checks the "weapon" slot, then the "pistol" slot, then falls back to the best bought sniper
    /// rifle. Returns null only when neither slot holds a sniper and none is bought.
    /// </summary>
    public WeaponItem CurrentSniperRifle()
    {
        WeaponItem weapon = GetSecondaryWeapon();
        
        if (weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            weapon = GetPrimaryWeapon();
            if (weapon == null || weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
            {
                weapon = BestUnlockedSniperRifle();
            }
        }
        return weapon;
    }
}
