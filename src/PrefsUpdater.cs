/*
 * Migrates saved player preferences through a chain of numbered update steps. RunUpdate needs
 * Start to have run first; it calls UpdatePrefs and then, on the first run after an app update,
 * grants rank rewards and may refill energy. UpdatePrefs reads the stored prefs version, or picks
 * 0 for a returning player and the newest version for a new one. It then runs each remaining step
 * in order and stores the version after each step. The steps delete or rewrite keys in
 * ObscuredPrefs and PersistentData, set progress on mission sets, and may start coroutines that
 * finish later.
 */
using System;
using Action = System.Action;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Galnovia;
using UnityHelpers;
using System.Collections.Generic;
using System.Collections;

/// <summary> Class for updating PlayerPrefs. </summary>
public class PrefsUpdater : MonoBehaviour
{
	/// <summary>
	/// If this key exists at Awake, the player ran an earlier build, even one that stored no prefs
	/// version.
	/// </summary>
	private const string keyThatAllAppVersionsHave = "qualitySetting";
    /// <summary>
    /// Stored bundle version codes below this value get an energy refill in
    /// RefillEnergyOnApplicationUpdate.
    /// </summary>
    const int THRESHOLD_BUNDLE_VERSION_CODE = 383;
    
	#region Fields
	/// <summary>
	/// Static, so it keeps the version between calls; SetPrefsVersion keeps it equal to the stored
	/// "AppPrefsVersion".
	/// </summary>
	private static int appPrefsVersion;
    public static PrefsUpdater Instance;
    /// <summary>
    /// UpdateFrom1To2 writes boss completion and progress indexes into these two sets.
    /// </summary>
    public ChallengeMissionSet harbor;
    public ChallengeMissionSet metro;
    /// <summary>
    /// Set in Start; RunUpdate refuses to work before then.
    /// </summary>
    bool _started = false;
    bool _playedBefore = false;
    #endregion

    private void Awake()
    {
        Instance = this;
        // Read once here, so the check reflects the keys present when this object woke, not any
        // written later in the session.
        _playedBefore = ObscuredPrefs.HasKey(keyThatAllAppVersionsHave);
    }

    public void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        _started = true;
    }

    /// <summary> Updates current prefs version, else if first app launch,
    /// it set preferences version to the last preference update.
    /// First launch is determined by existence of PlayerPrefs.keyThatAllAppVersionsHave
    /// on the beginning </summary>
    public void RunUpdate()
    {
        // Called before Start, this logs an error and returns, so no update runs and the caller
        // has to call again later.
        if (_started == false)
        {
            DDebug.LogError("RunUpdate() called to early - wont work");
            return;
        }

        UpdatePrefs();

        // Runs after UpdatePrefs, so rank rewards and the energy refill work on keys that are
        // already migrated.
        if (UserPreferences.firstRunAfterAppUpdate)
        {
            OnApplicationUpdate();
        }
    }


    /// <summary> Not public. Updates the prefs. </summary>
    public void UpdatePrefs()
    {
        // Put here all updates one by one. Each method updates previous version to latest.
        // e.g. UpdateFrom0To1() updates version 1, UpdateFrom1To2() updated version 1 to 2,
        // thus downloading game's latest newest version must set version 0 from save file with all updates from 0 to 2.
        Action[] updaters = new Action[]
            {
                UpdateFrom0To1,
                UpdateFrom1To2,
                UpdateFrom2To3,
                UpdateFrom3To4,
                UpdateFrom4To5,
                UpdateFrom5To6,
                UpdateFrom6To7,
                UpdateFrom7To8,
                UpdateFrom8To9
            };

        // There are three cases. A stored version wins. Otherwise a returning player starts at 0
        // and runs every step, while a new player is set to the newest version, 9, so the loop
        // below runs nothing.
        if (PersistentData.HasKey("AppPrefsVersion"))
        {
            appPrefsVersion = PersistentData.GetInt("AppPrefsVersion");
        }
        else if (_playedBefore)
        {
            // User has played the game before, we must to force set preferences version to 0.
            SetPrefsVersion(0);
        }
        else
        {
            // User played the game for the first time. Set version to the last one.
            SetPrefsVersion(updaters.Length);
        }

        // Run all appropriate updaters
        for (int i = appPrefsVersion; i < updaters.Length; i++)
        {
            // Storing the version after each step lets a later launch resume after the last
            // finished step; for example, a stored 7 runs UpdateFrom7To8 and UpdateFrom8To9 and
            // ends at 9.
            updaters[i]();
            SetPrefsVersion(i + 1);
            
        }
    }

    /// <summary>
    /// Deletes the per-mission keys for every harbor and metro mission listed, then locks the Metro
    /// world and stores 1 under "Magnum044".
    /// </summary>
    private void UpdateFrom0To1()
    {
        LockMission("TutorialMission2");
        LockMission("TutorialMission3");
        LockMission("Mission2");
        LockMission("Mission3");
        LockMission("Mission11");
        LockMission("Mission12");
        LockMission("Mission25");
        LockMission("Mission10");
        LockMission("Mission13");
        LockMission("Mission4");
        LockMission("Mission19");
        LockMission("Mission20");
        LockMission("Mission14");
        LockMission("Mission17");
        LockMission("Mission18");
        LockMission("Mission6");
        LockMission("Mission9");
        LockMission("Mission5");
        LockMission("Mission8");
        LockMission("Mission15");
        LockMission("Mission21");
        LockMission("Mission16");
        LockMission("Mission7");
        LockMission("Mission22");
        LockMission("Mission24");
        LockMission("SpecMission1");
        LockMission("SpecMission2");
        LockMission("SpecMission3");
        LockMission("SpecMission4");
        LockMission("SpecMission5");
        LockMission("BossMission1");

        LockMission("Mission33METRO");
        LockMission("MissionMetro1");
        LockMission("MissionMetro12");
        LockMission("Mission39METRO");
        LockMission("MissionMetro4");
        LockMission("MissionMetro16");
        LockMission("MissionMetro6");
        LockMission("MissionMetro9");
        LockMission("MissionMetro20");
        LockMission("MissionMetro10");
        LockMission("MissionMetro5");
        LockMission("Mission36METRO");
        LockMission("MissionMetro18");
        LockMission("Mission38METRO");
        LockMission("Mission37METRO");
        LockMission("MissionMetro17");
        LockMission("MissionMetro11");
        LockMission("MissionMetro14");
        LockMission("MissionMetro15");
        LockMission("MissionMetro19");
        LockMission("MissionMetro8");
        LockMission("Mission34METRO");
        LockMission("MissionMetro21");
        LockMission("MissionMetro23");
        LockMission("MissionMetro24");
        LockMission("MissionMetro26");
        LockMission("Mission40METRO");
        LockMission("MissionMetro3");
        LockMission("MissionMetro2");
        LockMission("SpecMissionMetro3");
        LockMission("Mission35METRO");
        LockMission("MissionMetro13");
        LockMission("MissionMetro28");
        LockMission("StartMetro29");
        LockMission("StartMetro30");
        LockMission("SpecMissionMetro1");
        LockMission("SpecMissionMetro2");
        LockMission("MissionMetro7");
        LockMission("SpecMissionMetro6New");
        LockMission("SpecMissionMetro5");
        LockMission("BossMissionMetro");

        LockWorld("Metro");

        ObscuredPrefs.SetInt("Magnum044", 1);

    }

    private void UpdateFrom1To2()
    {
        // The order of each array matters: the first mission without a completion key decides how
        // far that set has progressed.
        string[] startMissions = new string[] {"StartTutorialAllInOne", "Start_666", "Start_m1wh", "Start_m2wh", "StartM3dog3",
         "StartMn32", "StartM1helmet", "StartM2dog2", "StartM4x", "StartM5x", "StartM_Mega2", "StartM3grenade", "Start_m15db","StartM2helmet","StartM16x",
         "Start_m3wh","Start_m1dbz","Start_m14db","StartM6x","StartM7x", "StartM15x","StartM17x", "StartM18x", "StartM_4", "StartM1dog", "StartM_4o", "StartMn34", "StartMn35","StartMega"};

        string[] specOpsMissions = new string[] {"SpecMission1","Start_SpecNew1", "StartSpec2new2", "StartSpecBomb","StartSpecHeli"};

        string bossMission = "BossMission1";

        string[] startMissionsMetro = new string[] {"Mission33METRO","MissionMetro1", "MissionMetro12", "Mission39METRO","MissionMetro4","MissionMetro16","MissionMetro6",
        "MissionMetro9","MissionMetro20","MissionMetro10","MissionMetro5","Mission36METRO","MissionMetro18","Mission38METRO","Mission37METRO","MissionMetro17","MissionMetro11","MissionMetro14",
        "MissionMetro15","MissionMetro19","MissionMetro8","Mission34METRO","MissionMetro21","MissionMetro23","MissionMetro24","MissionMetro26","Mission40METRO","MissionMetro3","MissionMetro2",
        "SpecMissionMetro3","Mission35METRO","MissionMetro13",  "MissionMetro28","StartMetro29", "StartMetro30"};

        string[] specOpsMissionsMetro = new string[] {"SpecMissionMetro1", "SpecMissionMetro2", "MissionMetro7", "SpecMissionMetro6New", "SpecMissionMetro5"};

        string bossMissionMetro = "BossMissionMetro";

        // The boss counts as done if its completion key exists at all, whatever value it holds.
        harbor.BossCompleted = ObscuredPrefs.HasKey("challenge_mission_finished_complete" + bossMission);
        metro.BossCompleted = ObscuredPrefs.HasKey("challenge_mission_finished_complete" + bossMissionMetro);

        // Starting at the array length means that when every mission has a completion key, the
        // index stays past the end; with all 29 harbor start missions done, CurrentPrimary is 29.
        harbor.CurrentPrimary = startMissions.Length;
        harbor.CurrentSpecops = specOpsMissions.Length;

        metro.CurrentPrimary = startMissionsMetro.Length;
        metro.CurrentSpecops = specOpsMissionsMetro.Length;

        
        // The loop stops at the first missing key, so if the first two missions are done and the
        // third is not, CurrentPrimary is 2 even if later ones are done.
        for (int i = 0; i < startMissions.Length; i++)
        {
            if (!ObscuredPrefs.HasKey("challenge_mission_finished_complete" + startMissions[i]))
            {
                harbor.CurrentPrimary = i;
                break;
            }
        }

        for (int i = 0; i < specOpsMissions.Length; i++)
        {
            if (!ObscuredPrefs.HasKey("challenge_mission_finished_complete" + specOpsMissions[i]))
            {
                harbor.CurrentSpecops = i;
                break;
            }
        }

        for (int i = 0; i < startMissionsMetro.Length; i++)
        {
            if (!ObscuredPrefs.HasKey("challenge_mission_finished_complete" + startMissionsMetro[i]))
            {
                metro.CurrentPrimary = i;
                break;
            }
        }

        for (int i = 0; i < specOpsMissionsMetro.Length; i++)
        {
            if (!ObscuredPrefs.HasKey("challenge_mission_finished_complete" + specOpsMissionsMetro[i]))
            {
                metro.CurrentSpecops = i;
                break;
            }
        }
    }

    private void UpdateFrom2To3()
    {
        // Removes the stored price and currency-type keys of each available gear item, the upgrade
        // price coefficients for indexes 1 to 7, and the main reward keys of every world's
        // missions.
        List<GearItem> items = EquipmentManager.Instance.GetAllAvailableGears();

        foreach (var item in items)
        {
            ObscuredPrefs.DeleteKey("GearItem.Price." + item.itemKey);
            PlayerPrefs.DeleteKey("GearItem.CurrencyTypeIsSoft." + item.itemKey);
        }

        for (int i = 1; i < 8; i++)
        {
            UserPreferences.ClearUpgradePriceCoefficient(i);
        }

        // Every world set in the assets is cleared, not only harbor and metro, covering the main,
        // spec ops, boss and sniper lists.
        List<ChallengeMissionSet> allWorldMissions = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;

        foreach (var missionSet in allWorldMissions)
        {
            ClearRewardsFor(missionSet.missions);
            ClearRewardsFor(missionSet.specOps);
            ClearRewardsFor(missionSet.boss);
            ClearRewardsFor(missionSet.sniper);
        }
    }

    private void UpdateFrom3To4()
    {
        UserPreferences.FirstUpgradeDone = true;
    }

    private void UpdateFrom4To5()
    {
        const string FIRSTUPDATEVERIONKEY = "DailyTaskManager.FirstDay";
        // One day before now, stored in dd-MM-yyyy format.
        DateTime dayBeforeNow = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0));
        PersistentData.SetString(FIRSTUPDATEVERIONKEY, dayBeforeNow.ToString("dd-MM-yyyy"), true);
    }

    private void UpdateFrom5To6()
    {
        // StartCoroutine returns at once, so the loop stores version 6 before the conversion runs;
        // the conversion waits for the end of the frame and then for the product list.
        StartCoroutine(ConvertDeprecatedPeriodicalPromotions());
    }

    /// <summary>
    /// Starts the same conversion as UpdateFrom5To6.
    /// </summary>
    private void UpdateFrom6To7()
    {
        StartCoroutine(ConvertDeprecatedPeriodicalPromotions());
    }

    private void UpdateFrom7To8()
    {
        RestoreMedkitsFromPreviousKey();
    }

    private void UpdateFrom8To9()
    {
        // we switched from ObscuredPrefs to PersistentData & converted stars

        List<ChallengeMissionSet> allWorldMissions = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
        // In every world set, the missions below each current index count as completed and have
        // their stars moved; the boss is moved only when BossCompleted is set.
        int index = 0;

        foreach (var missionSet in allWorldMissions)
        {
            // Primary
            index = missionSet.GetCurrentMainMissionIndex();
            // The set's current index is used as a count, so an index of 3 migrates missions 0, 1
            // and 2 of that list.
            for (int i = 0; i < index; i++)
            {
                UpdateMissionStars(missionSet.missions[i]);
            }

            // Sniper
            index = missionSet.GetCurrentSniperMissionIndex();
            for (int i = 0; i < index; i++)
            {
                UpdateMissionStars(missionSet.sniper[i]);
            }

            // Special
            index = missionSet.GetCurrentSpecOpsMissionIndex();
            for (int i = 0; i < index; i++)
            {
                UpdateMissionStars(missionSet.specOps[i]);
            }

            // Boss
            if (missionSet.BossCompleted)
                UpdateMissionStars(missionSet.GetCurrentBossMission());
        }
    }

    /// <summary>
    /// Packs the three old star flags into one value stored under "missionStars_" plus the key:
    /// complete adds 2, health adds 4 and headshots adds 8, so complete plus headshots gives 10.
    /// </summary>
    private void UpdateMissionStars(ChallengeMission mission)
    {
        var key = mission.PrefsUniqueKey;

        string id1 = "challenge_mission_star_for_complete" + key;
        string id2 = "challenge_mission_star_for_health" + key;
        string id3 = "challenge_mission_star_for_headshots" + key;

        int flag = 0;
        flag |= ObscuredPrefs.GetBool(id1) ? 2 : 0;
        flag |= ObscuredPrefs.GetBool(id2) ? 4 : 0;
        flag |= ObscuredPrefs.GetBool(id3) ? 8 : 0;

        // A mission with no stars writes nothing and deletes nothing.
        if (flag != 0)
        {
            // User has some stars collected

            // We have to save, because flag will be overriden by next mission when iterating 
            PersistentData.SetInt("missionStars_" + key, flag, true);

            ObscuredPrefs.DeleteKey(id1);
            ObscuredPrefs.DeleteKey(id2);
            ObscuredPrefs.DeleteKey(id3);
            ObscuredPrefs.DeleteKey("starsTaken" + key);
        }
    }

    private IEnumerator ConvertDeprecatedPeriodicalPromotions()
    {
        // Dont read prefs until PersistentData has initialized
        yield return new WaitForEndOfFrame();
        // Without a purchase controller nothing is registered and the conversion does not run.
        if (PMPurchaseController.Instance != null)
        {
            // Registers before asking for the products, so a reply sent during
            // GetAllDefinedProducts still reaches the handler.
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.GetAllDefinedProducts();
        }
    }

    private void OnAvailableProductsReceived(List<PMProductInfo> products)
    {
        // Unregisters first, so the conversion runs once for this registration even if the product
        // event fires again.
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
        PeriodicalPromotions.ConvertDeprecatedPromotions();
    }

    // Remove all missions rewards keys, now we dont use rewards to days but all rewards as defined in missions config.
    private void ClearRewardsFor(List<ChallengeMission> missions)
    {
        for (int i = 0, count = missions.Count; i < count; i++)
        {
            ObscuredPrefs.DeleteKey("challenge_mission_main_reward" + missions[i].PrefsUniqueKey);
        }
    }

    private void SetPrefsVersion(int prefsVersion)
    {
        // Updates the static field and the stored key together, so the update loop and a later
        // launch see the same version.
        appPrefsVersion = prefsVersion;
        PersistentData.SetInt("AppPrefsVersion", prefsVersion, false);
    }

    /// <summary> Marks a mission on given world as locked. </summary>
    /// <param name="missionUniqueKey"> mission unique key. </param>
    /// <param name="locked"> Is this mission locked? </param>
    private void LockMission(string missionUniqueKey, bool locked = true)
    {
        // I dont really know what these keys are used for, but they are not used anywhere else so I just remove them.
        ObscuredPrefs.DeleteKey("challenge_mission_animated_on_complete" + missionUniqueKey);
        ObscuredPrefs.DeleteKey("challenge_mission_recommended_total_power" + missionUniqueKey);
        ObscuredPrefs.DeleteKey("challenge_mission_xp_reward" + missionUniqueKey);
        ObscuredPrefs.DeleteKey("challenge_mission_main_reward" + missionUniqueKey);
        ObscuredPrefs.DeleteKey("challenge_mission_aiming_time_factor" + missionUniqueKey);
    }

    /// <summary> Marks world as locked. </summary>
    private void LockWorld(string worldUniqueKey, bool locked = true)
    {    
        // With the default locked = true, LockWorld("Metro") writes true under
        // "world_uncovered_Metro" in PersistentData and under "challenge_mission_set_locked_Metro"
        // in ObscuredPrefs.
        PersistentData.SetBool("world_uncovered_" + worldUniqueKey, locked, true);
        ObscuredPrefs.SetBool("challenge_mission_set_locked_" + worldUniqueKey, locked);
    }

    private void RestoreMedkitsFromPreviousKey()
    {
        const string medkitCountKey = "new_medkit_item";

        // Adds the old count to the current one and then deletes the old key, so running this
        // again adds nothing; 3 current and 5 under the old key leave 8 and log 5.
        if (ObscuredPrefs.HasKey(medkitCountKey))
        {
            int prev = UserPreferences.Medkits;
            UserPreferences.Medkits += ObscuredPrefs.GetInt(medkitCountKey);
            ObscuredPrefs.DeleteKey(medkitCountKey);

            DDebug.Log("Prefs updater Restored " + (UserPreferences.Medkits - prev) + " medkits");
        }
    }

    private void OnApplicationUpdate()
    {
        // Reached only on the first run after an app update, and only after the prefs have been
        // migrated.
        MonoSingleton<PersistentAssets>.instance.ranks.GrantRewardsForAquiredRanks();
        RefillEnergyOnApplicationUpdate();
    }

    /// <summary>
    /// Fill the _energy to s_maxEnergy value for users who had some energy points added befor game update.
    /// We make decision by check if we are making update from bundle with no getPointsOnDeath and grenadeSniper feature.
    /// On all later versions we set getPointsOnDeath to true.
    /// </summary>
    private void RefillEnergyOnApplicationUpdate()
    {
        // A missing key reads as 0 and so also triggers the refill; a stored 380 refills, while
        // 383 does not.
        if (ObscuredPrefs.GetInt("BUNDLE_VERSION_CODE_KEY", 0) < THRESHOLD_BUNDLE_VERSION_CODE)
        {
            DailyChallengeController.RefillEnergyToMax();
        }
    }
}
