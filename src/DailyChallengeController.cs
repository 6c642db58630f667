/*
 * Runs two timed systems: an energy pool of up to 8 points that refills one point per configured
 * interval, and item upgrades that arrive after a delivery delay. Times are seconds counted from
 * time1970, kept both on the local clock and on a server clock extrapolated from the last server
 * timestamp. The server value is used when isSync holds and a server record exists.
 * StartUpgradeDelivery stores due times, lists the key and arms a timer that calls UpgradeItem,
 * while RestoreUpgradesDeliveryTimes rearms or settles listed keys from storage. Update must be
 * called regularly to credit refilled energy.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;
using System.Linq;

public static class DailyChallengeController
{
    #region Delivery Time/Upgrade methods

    const int timeSpanInMinutes = 60 * 24;
    const bool resetAfterTimeSpan = true;

    public const string enableEnergyAutoRefill = "enableEnergyAutoRefill";

    const string NumEaglesForUpgradeDeliveryMinuteKey = "NumEaglesForUpgradeDeliveryMinute_Key";
    /// <summary>
    /// Cached rate in eagles per minute of waiting. The first positive stored value is kept for the
    /// rest of the run, while a zero or negative stored value is ignored and the default 1 is
    /// returned, with the read retried on later accesses.
    /// </summary>
    static float _numEaglesForUpgradeDeliveryMinute = 1f;
    static bool numEaglesForUpgradeDeliveryMinuteAssigned = false;
    public static float NumEaglesForUpgradeDeliveryMinute
    {
        get
        {
            if (numEaglesForUpgradeDeliveryMinuteAssigned == false)
            {
                float numEaglesForUpgradeDeliveryMinuteLocal = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(NumEaglesForUpgradeDeliveryMinuteKey, _numEaglesForUpgradeDeliveryMinute);
                if (numEaglesForUpgradeDeliveryMinuteLocal > 0f)
                {
                    _numEaglesForUpgradeDeliveryMinute = numEaglesForUpgradeDeliveryMinuteLocal;

                    numEaglesForUpgradeDeliveryMinuteAssigned = true;
                }
            }

            return _numEaglesForUpgradeDeliveryMinute;
        }
        set
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat(NumEaglesForUpgradeDeliveryMinuteKey, value);
        }
    }
    static readonly string energyRefillKey = "energyRefillKey";

    private const string EnergyRefillPriceKey = "EnergyRefillPrice_Key";
    /// <summary>
    /// Price of a full energy refill, stored obscured with a default of 40; BuyEnergy reads it both
    /// to check the balance and to charge.
    /// </summary>
    public static int refillPrice { get { return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(EnergyRefillPriceKey, 40); } set { CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(EnergyRefillPriceKey, value); } }

    private const string HeadshotBonusKey = "HeadshotBonus_Key";
    public static int headshotBonus { get { return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(HeadshotBonusKey, 5); } set { CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(HeadshotBonusKey, value); } }
    
    /// <summary>
    /// Minutes per energy point, kept in plain PlayerPrefs with a default of 5 and saved on every
    /// set; Update and SetNextEnergyTimeStamp multiply it by 60 to get seconds.
    /// </summary>
    public static int oneEnergyRefillTimeInMinutes { get { return PlayerPrefs.GetInt(energyRefillKey, 5); } set { PlayerPrefs.SetInt(energyRefillKey, value); PlayerPrefs.Save(); } }

    /// <summary>
    /// Rebuilds upgrade timers from the stored list: each listed key still present is settled at
    /// once if its due time has passed, otherwise a timer is armed for the remaining seconds.
    /// </summary>
    public static void RestoreUpgradesDeliveryTimes()
    {
        if (!Galnovia.PersistentData.HasKey(ongoingUpgradesKeys))
        {
            return;
        }

        string[] upgradesKeys;
        // Entries are written with a trailing comma, so the split leaves an empty last element
        // ('a,b,' gives 'a', 'b' and ''); the empty check below skips it.
        upgradesKeys = Galnovia.PersistentData.GetString(ongoingUpgradesKeys, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted).Split(ongoingUpgradesSeparator);

        for (int i = 0; i < upgradesKeys.Length; i++)
        {
            string currentKey = upgradesKeys[i];

            if (!string.IsNullOrEmpty(currentKey) && Galnovia.PersistentData.HasKey(currentKey))
            {
                long remainingTime;

                // Turns a local delivery key into its server twin, e.g. 'X_deliveryTime_local'
                // becomes 'X_deliveryTime_server'.
                string serverKey = currentKey.Replace(localTimeSuffix, serverTimeSuffix);
                // The server due time wins only while the clocks are synced; otherwise the local
                // due time is compared with the local clock. Either way remainingTime is the
                // seconds left, negative when overdue.
                if (Galnovia.PersistentData.HasKey(serverKey) && isSync)
                {
                    remainingTime = Galnovia.PersistentData.GetLong(serverKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - serverTime;
                }
                else
                {
                    remainingTime = Galnovia.PersistentData.GetLong(currentKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - localTime;
                }
                
                // Overdue deliveries are applied immediately instead of being given a zero or
                // negative timer.
                if (remainingTime <= 0)
                {
                    UpgradeItem(currentKey);
                    RemoveOngoingUpgrade(currentKey, false);
                }
                else
                {
                    long time = remainingTime;
                    string localKey = currentKey;
                    // The timer is stored under the same key, so a later timer for that key
                    // replaces it.
                    SetDelayedUpgradeCallback(time, new UnityHelpers.Call.Delegate(delegate
                    {
                        UpgradeItem(localKey);
                        return;
                    }), currentKey);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no list was ever stored, otherwise the remaining seconds of each listed
    /// delivery still pending, in list order; overdue entries are left out, so the list can be
    /// empty.
    /// </summary>
    public static List<long> GetUpgradesDeliveryTimes()
    {
        if (!Galnovia.PersistentData.HasKey(ongoingUpgradesKeys))
        {
            return null;
        }

        string[] upgradeKeys;
        upgradeKeys = Galnovia.PersistentData.GetString(ongoingUpgradesKeys, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted).Split(ongoingUpgradesSeparator);

        List<long> times = new List<long>();
        for (int i = 0; i < upgradeKeys.Length; i++)
        {
            string currentKey = upgradeKeys[i];

            if (!string.IsNullOrEmpty(currentKey) && Galnovia.PersistentData.HasKey(currentKey))
            {
                long remainingTime;

                string serverKey = currentKey.Replace(localTimeSuffix, serverTimeSuffix);
                if (Galnovia.PersistentData.HasKey(serverKey) && isSync)
                {
                    remainingTime = Galnovia.PersistentData.GetLong(serverKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - serverTime;
                }
                else
                {
                    remainingTime = Galnovia.PersistentData.GetLong(currentKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - localTime;
                }

                if (remainingTime > 0)
                {
                    times.Add(remainingTime);
                }
            }
        }
        return times;
    }

    /// <summary>
    /// Applies a finished delivery given its full local key and returns whether a level was
    /// granted. Once the key is confirmed pending, its record and timer are removed before the
    /// stat, item and level checks, so a key that fails those checks is still consumed.
    /// </summary>
    public static bool UpgradeItem(string key)
    {
        // Stat names are matched as substrings of the key in this order, and the first hit decides
        // the stat.
        string[] keys = { "clipCapacity", "accuracy", "fireRate", "cooldown", "zoom" };

        string foundKey = string.Empty;
        WeaponItem weaponItem = null;
        GearItemUpgrade gearItemUpgrade = null;

        // Check if any upgrade for any weapon/powerup is present
        if (!IsUpgrading(key, false))
        {
            return false;
        }

        if (delayedUpgradeCallbacks != null && delayedUpgradeCallbacks.ContainsKey(key))
        {
            delayedUpgradeCallbacks[key].Abort();
            delayedUpgradeCallbacks.Remove(key);
        }

        RemoveOngoingUpgrade(key, false);

        // Find what upgrade
        for (int i = 0; i < keys.Length; i++)
        {
            if (key.Contains(keys[i]))
            {
                foundKey = keys[i];

                break;
            }
        }

        // If it is an upgrade
        if (string.IsNullOrEmpty(foundKey))
        {
            return false;
        }

        // Find what weapon/powerup it is for and upgrade level
        List<WeaponItem> allWeapons = EquipmentManager.Instance.GetAllAvailableWeapons();

        // The first available weapon whose itemKey occurs anywhere in the key is taken, so list
        // order decides when one item key is contained in another.
        var gearItem = allWeapons.FirstOrDefault(delegate (WeaponItem weaponItem1)
        {
            return key.Contains(weaponItem1.itemKey);
        });

        if (gearItem == null)
        {
            return false;
        }

        weaponItem = gearItem as WeaponItem;
        // The value from IsItemUpgraded plus one indexes the stat's upgrade array; an index
        // outside the array yields null and the method returns false without changing the level.
        int currentUpgradeLevel = PersistentDataAccessors.IsItemUpgraded(gearItem, foundKey) + 1;

        switch (foundKey)
        {
            case "accuracy":
                gearItemUpgrade = currentUpgradeLevel < 0 ||
                    currentUpgradeLevel >= weaponItem.UpgradesAccuracy.Length ? null : weaponItem.UpgradesAccuracy[currentUpgradeLevel];
                break;
            case "fireRate":
                gearItemUpgrade = currentUpgradeLevel < 0 ||
                    currentUpgradeLevel >= weaponItem.UpgradesFireRate.Length ? null : weaponItem.UpgradesFireRate[currentUpgradeLevel];
                break;
            case "zoom":
                gearItemUpgrade = currentUpgradeLevel < 0 ||
                    currentUpgradeLevel >= weaponItem.UpgradesZoom.Length ? null : weaponItem.UpgradesZoom[currentUpgradeLevel];
                break;
            case "clipCapacity":
                gearItemUpgrade = currentUpgradeLevel < 0 ||
                    currentUpgradeLevel >= weaponItem.UpgradesClipCapacity.Length ? null : weaponItem.UpgradesClipCapacity[currentUpgradeLevel];
                break;
            case "cooldown":
                gearItemUpgrade = currentUpgradeLevel < 0 ||
                    currentUpgradeLevel >= weaponItem.UpgradesCooldown.Length ? null : weaponItem.UpgradesCooldown[currentUpgradeLevel];
                break;
            default:
                break;
        }

        if (gearItemUpgrade == null)
        {
            return false;
        }

        // Perform upgrade
        key = gearItem.itemKey + "_" + foundKey;
        // The stored level counter under '<itemKey>_<stat>' is read with a default of 0 and raised
        // by one (2 becomes 3), then saved and sent with the 'UserUpgradeItem' event.
        int result = Galnovia.PersistentData.GetInt(key, 0, Galnovia.PersistentData.StartTrackMode.encrypted) + 1;
        Galnovia.PersistentData.SetInt(key, result, true);

        Galnovia.PersistentData.Save();

        Evt<GearItem, string, GearItemUpgrade, int>.Dispatch("UserUpgradeItem", gearItem, foundKey, gearItemUpgrade, result);

        return true;
    }
    /// <summary>
    /// Takes the base upgrade name, not the full key, and hands a pending delivery to UpgradeItem
    /// at once; no currency is handled here.
    /// </summary>
    public static void BuyInstantUpgradeDelivery(string upgradeName)
    {
        if (IsUpgrading(upgradeName))
        {
            upgradeName += ongoingUpgradeKeySuffixLocal;
            UpgradeItem(upgradeName);
        }
    }

    public static int ConvertAwaitingTimeToInstantDeliveryPrice(long time)
    {
        if (time <= 0)
        {
            return 0;
        }

        // Seconds become minutes multiplied by the per-minute rate and rounded up: 90 s at rate 1
        // gives 1.5, charged as 2.
        return Mathf.CeilToInt(time / 60f * NumEaglesForUpgradeDeliveryMinute);
    }

    #region Delivery Times
    const string upgradeDeliveryTimeForWeaponKey = "weaponUpgradeDeliveryTimeForLevel_";
    const string weaponUpgradeFasterDelivery = "weaponUpgradeFasterDelivery_";
    public static int GetUpgradeDeliveryTimeForWeapon(int upgradeLevel)
    {
        // These base times are in seconds, from 1 minute (level 1) up to 50 minutes (level 7).
        int[] baseTimes = { 60 * 1, 60 * 5, 60 * 10, 60 * 20, 60 * 30, 60 * 40, 60 * 50 };
        // Levels below 1 read level 1 and levels above 7 read level 7, so level 9 reads the stored
        // value for level 7, with a default of 3000 s.
        upgradeLevel = Mathf.Clamp(upgradeLevel, 1, baseTimes.Length);

        int result = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt
            (upgradeDeliveryTimeForWeaponKey + upgradeLevel, baseTimes[upgradeLevel - 1]);

        return result;
    }
    public static void SetUpgradeDeliveryTimeForWeapon(int upgradeLevel, int time)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(upgradeDeliveryTimeForWeaponKey + upgradeLevel, time);
    }

    /// <summary>
    /// Records that the half-time speed-up was used; SetNewTimeUntilUpgradeDelivery passes the
    /// upgrade name joined to the upgrade number with '_'.
    /// </summary>
    public static void SetFasterUpgradeDeliveryUsedToTrueForWeapon(string upgradeName)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(weaponUpgradeFasterDelivery + upgradeName, true);
    }
    public static bool GetFasterUpgradeDelivery(string upgradeName)
    {
        return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool(weaponUpgradeFasterDelivery + upgradeName);
    }
    
    const string upgradeDeliveryTimeForPowerupKey = "powerupUpgradeDeliveryTimeForLevel_";
    public static int GetUpgradeDeliveryTimeForPowerup(int upgradeLevel)
    {
        // Unlike the weapon lookup there is no clamping and no base table, so any level without a
        // stored value reads 0.
        int result = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt
            (upgradeDeliveryTimeForPowerupKey + upgradeLevel, 0);

        return result;
    }
    public static void SetUpgradeDeliveryTimeForPowerup(int upgradeLevel, int time)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(upgradeDeliveryTimeForPowerupKey + upgradeLevel, time);
    }

    public static int GetUpgradeDeliveryTimeFor(GearItem item, int upgradeLevel)
    {
        // Only WeaponItem instances use the weapon table; every other GearItem uses the powerup
        // table.
        if (item is WeaponItem)
        {
            return GetUpgradeDeliveryTimeForWeapon(upgradeLevel);
        }
        else
        {
            return GetUpgradeDeliveryTimeForPowerup(upgradeLevel);
        }
    }
    public static void SetUpgradeDeliveryTimeFor(GearItem item, int upgradeLevel, int time)
    {
        if (item is WeaponItem)
        {
            SetUpgradeDeliveryTimeForWeapon(upgradeLevel, time);
        }
        else
        {
            SetUpgradeDeliveryTimeForPowerup(upgradeLevel, time);
        }
    }
    #endregion

    /// <summary>
    /// A delivery counts as pending exactly while its local due-time key exists; pass addSuffix
    /// false when upgradeName is already the full local key.
    /// </summary>
    public static bool IsUpgrading(string upgradeName, bool addSuffix = true)
    {
        if (addSuffix)
        {
            upgradeName += ongoingUpgradeKeySuffixLocal;
        }

        return Galnovia.PersistentData.HasKey(upgradeName);
    }

    public const string localTimeSuffix = "_local";
    public const string serverTimeSuffix = "_server";
    /// <summary>
    /// A pending delivery is stored as '&lt;name&gt;_deliveryTime_local' and, when synced,
    /// '&lt;name&gt;_deliveryTime_server'; the conversions between them rely on '_local' and
    /// '_server' being the only difference.
    /// </summary>
    public const string ongoingUpgradeKeySuffixLocal = "_deliveryTime" + localTimeSuffix;
    public const string ongoingUpgradeKeySuffixServer = "_deliveryTime" + serverTimeSuffix;
    /// <summary>
    /// Holds the comma-terminated list of local keys that RestoreUpgradesDeliveryTimes and
    /// GetUpgradesDeliveryTimes walk.
    /// </summary>
    public const string ongoingUpgradesKeys = "ongoingUpgradesKeys";
    public const char ongoingUpgradesSeparator = ',';
    /// <summary>
    /// Does nothing if the same name is already pending. deliveryTime is added to the current
    /// clocks, so a local time of 1000 and a delay of 300 give a local due time of 1300.
    /// </summary>
    public static void StartUpgradeDelivery(string upgradeName, long deliveryTime)
    {
        if (!IsUpgrading(upgradeName))
        {
            // Set delivery time
            string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
            Galnovia.PersistentData.SetLong(localKey, localTime + deliveryTime, true);

            string remoteKey = upgradeName + ongoingUpgradeKeySuffixServer;
            // The server due time is written only while synced; later reads fall back to the local
            // key when it is missing.
            if (isSync)
            {
                Galnovia.PersistentData.SetLong(remoteKey, serverTime + deliveryTime, true);
            }

            Evt<string>.Dispatch("ItemDeliveryStarted", upgradeName);
       
            SetDelayedUpgradeCallback(deliveryTime, new UnityHelpers.Call.Delegate(delegate
            {
                DailyChallengeController.UpgradeItem(localKey);
                return;
            }), localKey);

            // Each new key is appended with its own trailing separator, which RemoveOngoingUpgrade
            // relies on to cut exactly 'key,' out of the string.
            if (Galnovia.PersistentData.HasKey(ongoingUpgradesKeys))
            {
                string keys = Galnovia.PersistentData.GetString(ongoingUpgradesKeys, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
                Galnovia.PersistentData.SetString(ongoingUpgradesKeys, keys + localKey + ongoingUpgradesSeparator, true);
            }
            else
            {
                Galnovia.PersistentData.SetString(ongoingUpgradesKeys, localKey + ongoingUpgradesSeparator, true);
            }

            Galnovia.PersistentData.Save();
        }
    }
    /// <summary>
    /// With addSuffix true the name is a base name and both suffixes are appended to it. Either way
    /// both due-time keys are deleted, the local key is dropped from the list, and everything is
    /// saved.
    /// </summary>
    public static void RemoveOngoingUpgrade(string upgradeName, bool addSuffix = true)
    {
        string localKey = upgradeName;
        // Without the suffixes added, the name is already the local key, whose server key has
        // the server suffix in its place.
        string serverKey = upgradeName.Replace(ongoingUpgradeKeySuffixLocal, ongoingUpgradeKeySuffixServer);

        if (addSuffix)
        {
            localKey += ongoingUpgradeKeySuffixLocal;
            serverKey += ongoingUpgradeKeySuffixServer;
        }

        Galnovia.PersistentData.DeleteKey(localKey);
        Galnovia.PersistentData.DeleteKey(serverKey);

        if (Galnovia.PersistentData.HasKey(ongoingUpgradesKeys))
        {
            string keys = Galnovia.PersistentData.GetString(ongoingUpgradesKeys, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
            // Removes every occurrence of 'key,'; a key that was never listed leaves the string
            // unchanged.
            Galnovia.PersistentData.SetString(ongoingUpgradesKeys, keys.Replace(localKey + ongoingUpgradesSeparator, string.Empty), true);
        }

        Galnovia.PersistentData.Save();
    }

    /// <summary>
    /// Returns the seconds left, negative once overdue, or long.MaxValue when no delivery is
    /// pending for the name.
    /// </summary>
    public static long GetTimeUntilUpgradeDelivery(string upgradeName)
    {
        string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
        string serverKey = upgradeName + ongoingUpgradeKeySuffixServer;

        long result;

        if (Galnovia.PersistentData.HasKey(serverKey) && isSync)
        {
            result = Galnovia.PersistentData.GetLong(serverKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - serverTime;
        }
        else
        {
            if (!Galnovia.PersistentData.HasKey(localKey))
            {
                return long.MaxValue;
            }

            result = Galnovia.PersistentData.GetLong(localKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - localTime;
        }

        return result;
    }
    /// <summary>
    /// Halves the remaining wait of a pending delivery and rearms its timer; upgradeNumber only
    /// forms the name of the faster-delivery flag.
    /// </summary>
    public static void SetNewTimeUntilUpgradeDelivery(string upgradeName, int upgradeNumber)
    {
        string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
        string serverKey = upgradeName + ongoingUpgradeKeySuffixServer;

        if (!Galnovia.PersistentData.HasKey(serverKey) || !isSync)
        {
            if (!Galnovia.PersistentData.HasKey(localKey))
            {
                return;
            }

            // Without a server key, or while not synced, only the local due time is halved.
            long localRemainingTime = (Galnovia.PersistentData.GetLong(localKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - localTime) / 2;

            // Integer division truncates, so a due time 601 s away becomes 300 s away, and the new
            // due time is the local clock plus 300.
            Galnovia.PersistentData.SetLong(localKey, localTime + localRemainingTime, true);
            SetFasterUpgradeDeliveryUsedToTrueForWeapon(upgradeName + "_" + upgradeNumber);
            // The delivery's timer is moved to the new due time as well.
            SetDelayedUpgradeCallback(localRemainingTime, new UnityHelpers.Call.Delegate(delegate { UpgradeItem(localKey); }), localKey);
        }
        else
        {
            // The halved server wait is written to both keys, so the local due time is realigned
            // to the server one; a server due time 600 s away leaves both 300 s away.
            long remainingTime = (Galnovia.PersistentData.GetLong(serverKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted) - serverTime) / 2;

            Galnovia.PersistentData.SetLong(serverKey, serverTime + remainingTime, true);
            Galnovia.PersistentData.SetLong(localKey, localTime + remainingTime, true);

            SetFasterUpgradeDeliveryUsedToTrueForWeapon(upgradeName + "_" + upgradeNumber);
            SetDelayedUpgradeCallback(remainingTime, new UnityHelpers.Call.Delegate(delegate { UpgradeItem(localKey); }), localKey);
        }
    }
    #endregion

    #region Time things
    /// <summary>
    /// The last server timestamp in seconds; 0 means none has been received yet, which keeps isSync
    /// false.
    /// </summary>
    static long _serverTimestamp = 0;
    public static long serverTimestamp {
        // Setting the server time also records the local time at that moment, which serverTime
        // uses as its reference.
        set
        {
            _serverTimestamp = value;
            _localTimestamp = localTime;
        }
    }
    static long _localTimestamp = 0;
    public static long localTime
    {
        get
        {
            // DateTime.Now is local wall-clock time, so this count follows the device's time zone
            // and clock setting.
            return (long)(System.DateTime.Now.Subtract(time1970).TotalSeconds);
        }
    }
    public static long serverTime
    {
        get
        {
            // Extrapolates server time by the local seconds elapsed since the last server
            // timestamp: set to 5000 at local 4000, it reads 5060 at local 4060.
            return _serverTimestamp + (localTime - _localTimestamp);
        }
    }
    static readonly System.DateTime time1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);

    /// <summary>
    /// The next-energy due times and the flag that chooses between them are stored unencrypted and
    /// saved on every write; the times are parsed as 64-bit integers with '0' as the default.
    /// </summary>
    static long nextEnergyTimeServer
    {
        get
        {
            return System.Int64.Parse(Galnovia.PersistentData.GetString("nextEnergyTimeServer", "0", Galnovia.PersistentData.StartTrackMode.notEncrypted));
        }
        set
        {
            Galnovia.PersistentData.SetString("nextEnergyTimeServer", value.ToString(), false);
            Galnovia.PersistentData.Save();
        }
    }

    static long nextEnergyTimeLocal
    {
        get
        {
            return System.Int64.Parse(Galnovia.PersistentData.GetString("nextEnergyTimeLocal", "0", Galnovia.PersistentData.StartTrackMode.notEncrypted));
        }
        set
        {
            Galnovia.PersistentData.SetString("nextEnergyTimeLocal", value.ToString(), false);
            Galnovia.PersistentData.Save();
        }
    }

    static bool nextEnergyTimeUseServer
    {
        get
        {
            return Galnovia.PersistentData.GetInt("nextEnergyTimeUseServer", 0, Galnovia.PersistentData.StartTrackMode.notEncrypted) == 0 ? false : true;
        }
        set
        {
            Galnovia.PersistentData.SetInt("nextEnergyTimeUseServer", value ? 1 : 0, false);
            Galnovia.PersistentData.Save();
        }
    }

    const int maxEnergy = 8;
    static int _cachedCurrentEnergy = -1;
    /// <summary>
    /// Read once from storage, defaulting to maxEnergy when nothing is stored, and then served from
    /// the cache; -1 marks the cache as empty.
    /// </summary>
    static int currentEnergy
    {
        get
        {
            if (_cachedCurrentEnergy < 0)
            {
                _cachedCurrentEnergy = Galnovia.PersistentData.GetInt("dc_energy", maxEnergy, Galnovia.PersistentData.StartTrackMode.encrypted);
            }
            return _cachedCurrentEnergy;
        }
        set
        {
            // Compares with the stored value, not the cache, and adds only decreases to
            // LifetimeEnergyUsed: going from 5 to 3 adds 2, while refills add nothing.
            int prev = Galnovia.PersistentData.GetInt("dc_energy", maxEnergy, Galnovia.PersistentData.StartTrackMode.encrypted);
            if (value < prev)
            {
                UserPreferences.LifetimeEnergyUsed += prev - value;
            }
            Galnovia.PersistentData.SetInt("dc_energy", value, true);
            Galnovia.PersistentData.Save();
            _cachedCurrentEnergy = value;
        }
    }
    #endregion

    public static bool CanSavePrefs = false;
    public static bool isSync
    {
        get
        {
            // Synced only after a server timestamp has been received and the GetTimeStamp
            // singleton reports sync.
            return _serverTimestamp > 0 && UnityHelpers.MonoSingleton<GetTimeStamp>.instance.IsSync;
        }
    }

    #region interface methods

    public static int GetCurrentEnergy()
    {
        return currentEnergy;
    }

    public static int GetMaxEnergy()
    {
        return maxEnergy;
    }

    public static long GetNextEnergyTime()
    {
        // The server due time is used only if the clocks were synced when it was set and still are
        // now; otherwise the local due time applies.
        if (isSync && nextEnergyTimeUseServer)
        {
            return nextEnergyTimeServer;
        }
        else
        {
            return nextEnergyTimeLocal;
        }
    }

    public static long GetTimeUntilNextEnergy()
    {
        if (isSync && nextEnergyTimeUseServer)
        {
            // Positive while waiting, zero or negative once the next point is due; Update credits
            // a point only after the due time has strictly passed.
            return nextEnergyTimeServer - serverTime;
        }
        else
        {
            return nextEnergyTimeLocal - localTime;
        }
    }

    public static bool HasMaxEnergy()
    {
        return currentEnergy == maxEnergy;
    }

    public static void UseEnergy(int pEnergy = 1)
    {
        // A request larger than the current energy is ignored silently.
        if (currentEnergy >= pEnergy)
        {
            // While full, Update never advances the refill clock, so its stored due time can be
            // long past; starting a fresh interval here keeps that old due time from granting an
            // instant refill.
            if (HasMaxEnergy())
            {
                SetNextEnergyTimeStamp();
            }

            // The event is sent before the decrement, so listeners that read GetCurrentEnergy see
            // the old amount.
            Evt.Dispatch("EnergyConsumed");
            currentEnergy -= pEnergy;
        }
    }

    public static void UseAllEnergy()
    {
        // Goes through the setter, so the whole previous amount is added to LifetimeEnergyUsed.
        currentEnergy = 0;
    }

    public static void RefillEnergyToMax()
    {
        currentEnergy = GetMaxEnergy();
    }

    public static void AddFreeEnergy()
    {
        // Adds one point, never beyond maxEnergy, and leaves the refill clock untouched.
        currentEnergy = Mathf.Min(currentEnergy + 1, maxEnergy);
    }

    public static void BuyEnergy()
    {
        // Charges refillPrice and fills to the maximum; the analytics event gets the number of
        // points being added, computed before the fill.
        System.Action RefillEnergy = () =>
        {
            UserPreferences.HardCurrency -= refillPrice;
            //send analytics
            Evt<bool, int, int>.Dispatch("GameAnalytics.EnergyBought", false, refillPrice, maxEnergy - currentEnergy);
            currentEnergy = GetMaxEnergy();
        };

        // With too little currency, a purchase popup is shown and its confirm action runs the same
        // refill.
        if (UserPreferences.HardCurrency >= refillPrice)
        {
            RefillEnergy.Invoke();
        }
        else
        {
            PopupLoader.PopupDelegate<PurchasePopup> Purchase = delegate (PurchasePopup purchasePopup)
            {
                bool isBundle = false;
                string message = "NOT_ENOUGH_ENERGY";
                EvtDelegate Confirm = delegate ()
                {
                    RefillEnergy.Invoke();
                };
                EvtDelegate Close = null;
                string analytics_Source = string.Empty;
                purchasePopup.Show(refillPrice, isBundle, message, Confirm, Close, analytics_Source);
                return;
            };

            PopupLoader.Instance.GetPopup<PurchasePopup>(Purchase);
        }
    }

    /// <summary>
    /// Call regularly; it retries the time sync while not synced and credits refilled energy only
    /// after CanSavePrefs has been set.
    /// </summary>
    public static void Update()
    {
        if (!isSync)
        {
            UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Refresh();
        }

        if (CanSavePrefs == false)
        {
            return;
        }

        // A local due time of zero means no refill clock was started, so one is started and
        // nothing is credited on this call.
        if (nextEnergyTimeLocal == 0)
        {
            SetNextEnergyTimeStamp();
            return;
        }
        if (isSync && nextEnergyTimeUseServer)
        {
            if (serverTime > nextEnergyTimeServer)
            {
                if (!HasMaxEnergy())
                {
                    long _serverTime = serverTime;
                    // Steps back one interval per credited point until the due time is no longer
                    // passed or energy is full: with 300 s intervals, due at 1000 and now 1650, it
                    // credits 3 points (1650, 1350 and 1050 are all past 1000). Each point is
                    // saved at once and fires EnergyRefilled.
                    while (_serverTime > nextEnergyTimeServer && currentEnergy < maxEnergy)
                    {
                        ++currentEnergy;
                        _serverTime -= oneEnergyRefillTimeInMinutes * 60;
                        Evt.Dispatch("EnergyRefilled");
                    }
                    // The next interval starts from now, so the 50 s beyond the last whole
                    // interval in that example do not carry over.
                    SetNextEnergyTimeStamp();
                }
            }
        }
        else
        {
            if (localTime > nextEnergyTimeLocal)
            {
                if (!HasMaxEnergy())
                {
                    long _localTime = localTime;
                    while (_localTime > nextEnergyTimeLocal && currentEnergy < maxEnergy)
                    {
                        ++currentEnergy;
                        _localTime -= oneEnergyRefillTimeInMinutes * 60;
                        Evt.Dispatch("EnergyRefilled");
                    }
                    SetNextEnergyTimeStamp();
                }
            }
        }
    }

    /// <summary>
    /// Starts the next refill interval from now on both clocks when synced; when not, only the
    /// local due time is written and the flag makes readers ignore the older server value.
    /// </summary>
    static void SetNextEnergyTimeStamp()
    {
        long timeToAdd = oneEnergyRefillTimeInMinutes * 60;
        if (isSync)
        {
            nextEnergyTimeLocal = localTime + timeToAdd;
            nextEnergyTimeServer = serverTime + timeToAdd;
            nextEnergyTimeUseServer = true;
        }
        else
        {
            nextEnergyTimeLocal = localTime + timeToAdd;
            nextEnergyTimeUseServer = false;
        }
    }

    /// <summary>
    /// Keeps at most one pending sequence per key, aborting and replacing any existing one.
    /// Sequences run through Delayed.Call on the RestoreUpgradesDelivery singleton's GameObject.
    /// </summary>
    static void SetDelayedUpgradeCallback(float delay, UnityHelpers.Call.Delegate call, string key)
    {
        if (delayedUpgradeCallbacks == null)
        {
            delayedUpgradeCallbacks = new Dictionary<string, UnityHelpers.Sequence>();
        }
        else if (delayedUpgradeCallbacks.ContainsKey(key))
        {
            delayedUpgradeCallbacks[key].Abort();
            delayedUpgradeCallbacks.Remove(key);
        }

        delayedUpgradeCallbacks.Add(key, Delayed.Call(delay, call, UnityHelpers.MonoSingleton<RestoreUpgradesDelivery>.instance.gameObject));
    }

    static Dictionary<string, Sequence> delayedUpgradeCallbacks;

    public static void SetOneEnergyRefillTime(int numMinutes)
    {
        // Values below 1 are ignored, so the interval is never zero or negative minutes.
        if (numMinutes < 1)
        {
            return;
        }

        oneEnergyRefillTimeInMinutes = numMinutes;
    }
    #endregion
}
