/*
 * Defines a mission asset and the player progress attached to it. Whether a mission is finished or
 * locked is derived from counters on its ChallengeMissionSet, compared with missionIndex for each
 * mission type. Per-mission values such as stars, XP, reward, recommended power and flags are
 * persisted under keys built from PrefsUniqueKey, so missionSet, missionType and missionIndex must
 * be set before any of them is read. Stars are bit flags in one encrypted int. The two CheckStars
 * methods award them at the end of a run, and the reward methods compute payouts from the last
 * score results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityHelpers;
using Galnovia;

public class ChallengeMission : ScriptableObject
{
    public enum Type
    {
        survival,
        primary,
        specOp,
        boss,
        weaponTrial,
        sniper,
        pvp,
        shootingRange,
    }

    /// <summary>
    /// Each star is one bit of StarsData. The values 2, 4 and 8 are the bits that HasStarComplete,
    /// HasStarHealth and HasStarHeadshots test and set.
    /// </summary>
    [Flags]
    public enum StarsPointer : int
    {
        FirstStar = 2,
        SecondStar = 4,
        ThirdStar = 8
    }

    public MissionScene missionScene;

    public BalanceGlobal globalBalance;

    [SerializeField]
    private int recommendedWeaponPower;

    [SerializeField]
    private BalanceEnemy enemiesBalance;

    [SerializeField]
    private BalanceEnemy throwersBalance;
    public WeaponItem gunReward;
    public bool BoostSampleReward;
    /// <summary>
    /// missionSet, missionType and missionIndex are not serialized, so they must be assigned at
    /// runtime before Finished, Locked, MissionArray or any PrefsUniqueKey-based property is used.
    /// </summary>
    [NonSerialized]
    public ChallengeMissionSet missionSet;
    public int energyRequired = 2;
    public int xpReward = 1;
    public int mainReward;
    public float playerSkillChangeWeight = 1f;
    [NonSerialized]
    public ChallengeMission.Type missionType;
    [NonSerialized]
    public int missionIndex;

    public bool useStoryBriefing;
    public bool logMissionProgress;
    public string customLoaderName;
    public string customLoaderText;
    public float minLoadingTime;
    public int MoneyForFirstStars;
    public int MoneyForSecondStars;
    public FirebaseManager.FirebaseEvent missionCompleteFirebaseEvent;

    /// <summary>
    /// Complete version for the player, translated for his device language
    /// </summary>
    public string LocalizedDescriptionInMission
    {
        get
        {
            // Weapon trials share one fixed description key. Every other type reads its key from
            // missionScene.
            if (this.missionType != ChallengeMission.Type.weaponTrial)
            {
                return Localization.Get(this.missionScene.descriptionInMission);
            }
            else
            {
                return Localization.Get("weaponTrialMissionDsc");
            }
        }
    }

    /// <summary>
    /// Complete version for the player, translated for his device language
    /// </summary>
    public string LocalizedDescription
    {
        get
        {
            if (this.missionType != ChallengeMission.Type.weaponTrial)
            {
                return Localization.Get(this.missionScene.description);
            }
            else
            {
                return Localization.Get("weaponTrialMissionDsc");
            }
        }
    }

    public Task MainTask
    {
        get { return missionScene.mainTask; }
        set { missionScene.mainTask = value; }
    }

    public bool IsSurvivalOrWeaponTrial
    {
        get
        {
            return this.missionType == ChallengeMission.Type.survival || this.missionType == ChallengeMission.Type.weaponTrial;
        }
    }

    /// <summary>
    /// Mark the mission as completed, earning stars is a separate step right now
    /// </summary>
    public bool Finished
    {
        get
        {
            // Primary, specOp and sniper progress is a count of finished missions per set. A
            // mission is finished when that count exceeds its zero-based index, so a count of 3
            // means indices 0 to 2 are finished. Survival, weapon trial and the remaining types
            // never report finished.
            switch (this.missionType)
            {
                case ChallengeMission.Type.primary:
                    return this.missionSet.CurrentPrimary > this.missionIndex;
                case ChallengeMission.Type.specOp:
                    return this.missionSet.CurrentSpecops > this.missionIndex;
                case ChallengeMission.Type.sniper:
                    return this.missionSet.CurrentSniper > this.missionIndex;
                case ChallengeMission.Type.boss:
                    return this.missionSet.BossCompleted;

                default:
                    return false;
            }
        }
        set
        {
            if (value)
            {
                switch (this.missionType)
                {
                    case ChallengeMission.Type.primary:
                        // Max keeps the counter from moving backwards when an earlier mission is
                        // replayed. Finishing index 1 while the count is 3 leaves it at 3.
                        this.missionSet.CurrentPrimary = Mathf.Max(this.missionIndex + 1, this.missionSet.CurrentPrimary);
                        break;
                    case ChallengeMission.Type.specOp:
                        this.missionSet.CurrentSpecops = Mathf.Max(this.missionIndex + 1, this.missionSet.CurrentSpecops);
                        break;
                    case ChallengeMission.Type.sniper:
                        this.missionSet.CurrentSniper = Mathf.Max(this.missionIndex + 1, this.missionSet.CurrentSniper);
                        break;
                    case ChallengeMission.Type.boss:
                        this.missionSet.BossCompleted = true;
                        break;
                }
                
                // Achievements are checked only when a mission is marked finished, after the set
                // counter has been updated.
                CheckAchievementsForMission();
            }
            else
            {
                Debug.LogError("Cannot mark mission as not finished using this property");
            }
        }
    }

    private void CheckAchievementsForMission()
    {
        // This checks the mission held by the ChallengeBalance singleton, not the instance whose
        // Finished was set.
        ChallengeMission currentMission = MonoSingleton<ChallengeBalance>.instance.currentMission;
        if (currentMission.missionSet.Completed)
        {
            if (currentMission.missionSet.world == ChallengeMissionSet.World.harbor)
            {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.harbourCompleted, false);
            }
            else if (currentMission.missionSet.world == ChallengeMissionSet.World.metro)
            {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.metroCompleted, false);
            }
            else if (currentMission.missionSet.world == ChallengeMissionSet.World.desert)
            {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.desertCompleted, false);
            }
        }
        if (currentMission.missionType == ChallengeMission.Type.specOp)
        {
            AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.firstSpecialOpsCompleted, false);
        }
    }

    public void SendEvents()
    {
        if (this.missionScene.sendEventsOnMissionLoaded != null)
        {
            foreach (string eventLine in this.missionScene.sendEventsOnMissionLoaded)
            {
                // Each entry is either "name" or "name$argument". Empty pieces are dropped, and
                // only the first two pieces are used.
                string[] parts = eventLine.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    Evt<string>.Dispatch(parts[0], parts[1]);
                }
                else
                {
                    Evt.Dispatch(parts[0]);
                }
            }
        }
    }

    #region STARS

    private const string StarsDataTag = "missionStars_";
    private const string StarsAnimatedTag = "starsAnimated";

    /// <summary>
    /// These are the standard masks for a parallel bit count, which StarsTaken uses to count the
    /// set star bits.
    /// </summary>
    private const int Split1 = 0x55555555;
    private const int Split2 = 0x33333333;
    private const int Split4 = 0x0F0F0F0F;
    private const int SumOfBytes = 0x01010101;

    private int StarsData
    {
        get
        {
            // The encrypted stored value defaults to 0, which means no stars. The setter saves
            // immediately, so every star change is persisted at once.
            return PersistentData.GetInt(StarsDataTag + PrefsUniqueKey, 0, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetInt(StarsDataTag + PrefsUniqueKey, value, true);
            PersistentData.Save();
        }
    }

    public int StarsTaken
    {
        get
        {
            int data = StarsData;
            // This counts set bits. For example, StarsData 10 (complete and headshot stars): 10 -
            // 5 = 5, then 1 + 1 = 2, then 2 & 0x0F0F0F0F = 2, and 2 * 0x01010101 >> 24 = 2 stars.
            data = data - ((data >> 1) & Split1);
            data = (data & Split2) + ((data >> 2) & Split2);
            return ((data + (data >> 4)) & Split4) * SumOfBytes >> 24;
        }
    }

    public int StarsAnimated
    {
        get
        {
            // Unlike StarsData, this count is kept unencrypted in PlayerPrefs and defaults to 0.
            return PlayerPrefs.GetInt(StarsAnimatedTag + PrefsUniqueKey);
        }
        set
        {
            PlayerPrefs.SetInt(StarsAnimatedTag + PrefsUniqueKey,
                value);
            PlayerPrefs.Save();
        }
    }

    public bool HasStarComplete
    {
        get
        {
            return (StarsData & (int)StarsPointer.FirstStar) ==
                   (int)StarsPointer.FirstStar;
        }
        set
        {
            if(value)
            {
                // Each setter reads StarsData and writes it back with one bit changed, leaving the
                // other stars untouched.
                StarsData = StarsData | (int)StarsPointer.FirstStar;
            }
            else
            {
                StarsData = StarsData & ~((int)StarsPointer.FirstStar);
            }
        }
    }

    public bool HasStarHealth
    {
        get
        {
            return (StarsData & (int)StarsPointer.SecondStar) ==
                   (int)StarsPointer.SecondStar;
        }
        set
        {
            if (value)
            {
                StarsData = StarsData | (int)StarsPointer.SecondStar;
            }
            else
            {
                StarsData = StarsData & ~((int)StarsPointer.SecondStar);
            }
        }
    }

    public bool HasStarHeadshots
    {
        get
        {
            return (StarsData & (int)StarsPointer.ThirdStar) ==
                   (int)StarsPointer.ThirdStar;
        }
        set
        {
            if (value)
            {
                StarsData = StarsData | (int)StarsPointer.ThirdStar;
            }
            else
            {
                StarsData = StarsData & ~((int)StarsPointer.ThirdStar);
            }
        }
    }

    private void ResetStars()
    {
        this.StarsData = 0;
    }

    /// <summary>
    /// Calculate the taken stars and save 
    /// </summary>
    public void CheckStarsForMission()
    {
        // Both values come from the results of the last finished run, and the health comes from
        // the player manager at the time of the call.
        var startedScore = ScoreManager.lastResults["HeadshotKillCount"];
        var existedScore = ScoreManager.lastResults["KillCount"];
        var health = MonoSingleton<PlayerManager>.instance.playerHealth.Health;

        // The first primary mission of the harbor world is treated as the tutorial and always
        // earns the headshot and health stars.
        bool isTutorial =  this.missionIndex == 0 && this.missionType == Type.primary && this.missionSet.world == ChallengeMissionSet.World.harbor;

        // Both counters are reset, then each is set to 1 when that star was not yet held at the
        // start of this check, whether or not it is earned now.
        MoneyForFirstStars = 0;
        MoneyForSecondStars = 0;

        int starCount = 0;

        /// complete mission
        if(!HasStarComplete)
        {
            // The completion star is granted the first time this runs for the mission. It adds to
            // starCount but pays no soft currency.
            starCount++;
            HasStarComplete = true;
        }

        /// headshot counter
        if (!HasStarHeadshots)
        {
            // The headshot star needs headshots above 49% of kills. For example, 5 headshots out
            // of 10 kills passes (5 > 4.9), and 4 out of 10 does not.
            HasStarHeadshots = startedScore > (existedScore * 0.49f) || isTutorial;

            if (HasStarHeadshots)
            {
                starCount += 1;

                UserPreferences.SoftCurrency += this.missionSet.rewardForStar;
                Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionHeadshotStarBonus",
                    this.missionSet.rewardForStar, 0);
            }

            MoneyForFirstStars++;
        }

        /// player health
        if (!HasStarHealth)
        {
            // The health star needs more than 0.59 health at the end of the run.
            HasStarHealth = health > 0.59f || isTutorial;

            if (HasStarHealth)
            {
                starCount += 1;

                UserPreferences.SoftCurrency += this.missionSet.rewardForStar;
                Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionHealthStarBonus",
                    this.missionSet.rewardForStar, 0);
            }

            MoneyForSecondStars++;
        }

        // Register gathered stars
        if (starCount > 0)
        {
            // Only stars newly earned in this call are added to the global total, so a replay that
            // earns nothing adds nothing.
            StarBonusManager.StarsGathered += starCount;
        }
    }

    public void CheckStarsForSurvival()
    {
        var existedScore = ScoreManager.lastResults["KillCount"];

        // Survival stars scale with kills against a target of 20. The division is done in float.
        float limit = 20;
        float progress = existedScore / limit;

        // Stars are cleared first, so they reflect only this run. For example, 14 kills gives
        // progress 0.7, which passes 1/3 and 2/3 but not 1, so two stars are set.
        ResetStars();

        if (progress >= 1f / 3f)
        {
            HasStarComplete = true;
        }

        if (progress >= 2f / 3f)
        {
            HasStarHeadshots = true;
        }

        if (progress >= 1f)
        {
            HasStarHealth = true;
        }

        // The whole count from this run is added to the global total, including stars already
        // earned in earlier runs.
        StarBonusManager.StarsGathered += StarsTaken;
    }

    #endregion

    #region REWARDS

    public int GetKillReward()
    {
        return this.missionSet.rewardForKillsInMissions * ScoreManager.Instance.KillCount;
    }

    public int GetMainReward()
    {
        if (!this.IsSurvivalOrWeaponTrial)
        {
            if (this.Finished)
            {
                // A replay of an already finished mission pays 10% of the main reward, rounded.
                // For example, 250 pays 25.
                return Mathf.RoundToInt(this.MainReward * RewardFactorOnWinAgain);
            }
            return this.MainReward;
        }
        // Survival and weapon trial rewards come from this run's kills and headshots. The kill
        // rate is read from the current set on ChallengeBalance, not from this mission's set.
        int killReward = MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills * ScoreManager.Instance.KillCount;
        int headshotReward = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
        return killReward + headshotReward;
    }

    public int GetExpectedXP()
    {
        // Replaying a finished regular mission gives no XP. Survival and weapon trial missions
        // always return XPReward.
        if (this.Finished && !this.IsSurvivalOrWeaponTrial)
        {
            return 0;
        }
        return this.XPReward;
    }

    public void UpdateFinalReward()
    {
        this.GetMainReward();
    }

    public static string MissionType2String(ChallengeMission.Type type)
    {
        switch (type)
        {
            case ChallengeMission.Type.primary:
                return "PRIMARY";
            case ChallengeMission.Type.survival:
                return "SURVIVAL";
            case ChallengeMission.Type.weaponTrial:
                return "WEAPON_TRIAL";
            case ChallengeMission.Type.specOp:
                return "SPEC";
            case ChallengeMission.Type.boss:
                return "BOSS";
            case ChallengeMission.Type.sniper:
                return "SNIPER";
            default:
                return "MISSION TYPE NOT FOUND";
        }
    }

    #endregion

    #region PERSISTENCE
    /// <summary>
    /// Applied in GetMainReward to replays of finished missions.
    /// </summary>
    private const float RewardFactorOnWinAgain = 0.1f;

    public const string MISSION_FIRST_UNLOCK_KEY = "chalenge_mission_first_unlock";
    public const string MISSION_RECOMMENDED_TOTAL_POWER_KEY = "challenge_mission_recommended_total_power";
    public const string MISSION_XP_KEY = "challenge_mission_xp_reward";
    public const string MISSION_MAIN_REWARD_KEY = "challenge_mission_main_reward";
    public const string MISSION_AIMING_TIME_FACTOR_KEY = "challenge_mission_aiming_time_factor";
    public const string MISSION_ANIMATED_ON_COMPLETE_KEY = "challenge_mission_animated_on_complete";
    public const string MISSION_INTRODUCED_KEY = "mission_introduced_key";

    public string MissionTypeName
    {
        get { return MissionType2String(missionType); }
    }
    /// <summary>
    /// The mission name including its type and number
    /// </summary>
    public string MissionName
    {
        get
        {
            if (this.missionScene != null)
            {
                return this.missionScene.missionName;
            }
            else
            {
                DDebug.LogError(this.name + " has no mission scene set");
                return null;
            }
        }
        set
        {
            missionScene.missionName = value;
        }
    }

    public string SceneName
    {
        get
        {
            return missionScene.sceneName;
        }
        set
        {
            missionScene.sceneName = value;
        }
    }

    public string CheckpointName
    {
        get { return missionScene.checkpointName; }
        set { missionScene.checkpointName = value; }
    }


    public string LocalizedName
    {
        get
        {
            switch (this.missionType)
            {
                case ChallengeMission.Type.primary:
                    return Localization.Get("LevelNamePrimary") + " " + (this.missionIndex + 1);
                case ChallengeMission.Type.sniper:
                    return Localization.Get("LevelNameSniper") + " " + (this.missionIndex + 1);
                case ChallengeMission.Type.survival:
                    // One of three names is picked at random on each read, so two reads of this
                    // property can return different names for the same survival mission.
                    string[] survivalMissionsTags = new string[] { "levelnamesurvivala", "levelnamesurvivalb", "levelnamesurvivalc" };
                    return Localization.Get(
                        survivalMissionsTags[UnityEngine.Random.Range(0, survivalMissionsTags.Length)]);
                case ChallengeMission.Type.weaponTrial:
                    return Localization.Get("weapontrialmissiontitle");
                default:
                    return Localization.Get(this.missionScene.localizedNameKey);
            }
        }
    }

    // The actual list to iterate on the mission while playing
    public List<ChallengeMission> MissionArray
    {
        get
        {
            switch (this.missionType)
            {
                case ChallengeMission.Type.primary:
                    return this.missionSet.missions;
                case ChallengeMission.Type.specOp:
                    return this.missionSet.specOps;
                case ChallengeMission.Type.sniper:
                    return this.missionSet.sniper;
                default:
                    // Survival and weapon trial missions use the survival list. Any other
                    // remaining type, including pvp and shootingRange, gets the boss list.
                    if (this.IsSurvivalOrWeaponTrial)
                    {
                        return this.missionSet.survival;
                    }
                    else
                    {
                        return this.missionSet.boss;
                    }
            }
        }
    }

    public string PrefsUniqueKey
    {
        get
        {
            // The key joins the set's uniqueKey, the enum name of the type and the index, for
            // example uniqueKey "K", primary, index 2 gives "K_primary_2". Changing missionIndex
            // therefore moves every persisted value of the mission to another key.
            return this.missionSet.uniqueKey + "_" + this.missionType + "_" + this.missionIndex;
        }
    }

    public BalanceEnemy EnemiesBalance
    {
        get
        {
            // The aiming factor is applied lazily. The first read after SetAimingTimeFactor pushes
            // it into both balances before returning.
            if (this.enemiesBalancesDirty)
            {
                this.ChangeEnemiesHitBalances();
            }
            return this.enemiesBalance;
        }
    }

    public BalanceEnemy ThrowersBalance
    {
        get
        {
            if (this.enemiesBalancesDirty)
            {
                this.ChangeEnemiesHitBalances();
            }
            return this.throwersBalance;
        }
    }
    public bool Introduced
    {
        get { return PersistentData.GetBool(MISSION_INTRODUCED_KEY + PrefsUniqueKey, false, PersistentData.StartTrackMode.notEncrypted); }
        set { PersistentData.SetBool(MISSION_INTRODUCED_KEY + PrefsUniqueKey, value, false); }
    }

    /// <summary>
    /// Starts true, so the first balance read applies the stored factor, or 1 when none is stored.
    /// </summary>
    [NonSerialized]
    public bool enemiesBalancesDirty = true;

    public void SetAimingTimeFactor(float factor)
    {
        ObscuredPrefs.SetFloat(MISSION_AIMING_TIME_FACTOR_KEY + PrefsUniqueKey, factor);
        this.enemiesBalancesDirty = true;
    }

    private void ChangeEnemiesHitBalances()
    {
        float aimingFactor = ObscuredPrefs.GetFloat(MISSION_AIMING_TIME_FACTOR_KEY + PrefsUniqueKey, 1);
        // The flag is cleared before the factor is applied to both balances.
        this.enemiesBalancesDirty = false;

        //has to change thrower's balance
        this.enemiesBalance.SetAimingTimeFactor(aimingFactor);
        this.throwersBalance.SetAimingTimeFactor(aimingFactor);
    }

    public int XPReward
    {
        // A stored override wins. Without one, the serialized xpReward is returned. MainReward and
        // RecommendedWeaponPower follow the same pattern.
        get { return ObscuredPrefs.GetInt(MISSION_XP_KEY + PrefsUniqueKey, this.xpReward); }
        set { ObscuredPrefs.SetInt(MISSION_XP_KEY + PrefsUniqueKey, value); }
    }

    public int RecommendedWeaponPower
    {
        get
        {
            if (this.missionType == ChallengeMission.Type.survival || this.missionType == ChallengeMission.Type.weaponTrial)
            {
                // Survival power is the lower of the best equipped weapon and the current main
                // mission's value, raised to at least the first primary mission's value. For
                // example, best 120, current 200 and first 50 give 120, while best 30 gives 50.
                int powerRequiredForCharacter = Mathf.Min(EquipmentManager.Instance.GetBestEquippedWeaponForSurvival(), 
                    this.missionSet.GetCurrentMainMission().RecommendedWeaponPower);
                int recommendedPower = Mathf.Max(powerRequiredForCharacter, this.missionSet.missions.First().RecommendedWeaponPower);

                return recommendedPower;
            }
            else
            {
                return ObscuredPrefs.GetInt(MISSION_RECOMMENDED_TOTAL_POWER_KEY + PrefsUniqueKey, this.recommendedWeaponPower);
            }
        }
        set
        {
            ObscuredPrefs.SetInt(MISSION_RECOMMENDED_TOTAL_POWER_KEY + PrefsUniqueKey, value);
            ObscuredPrefs.Save();
        }
    }

    public int MainReward
    {
        get
        {
            return ObscuredPrefs.GetInt(MISSION_MAIN_REWARD_KEY + PrefsUniqueKey, this.mainReward);
        }
        set
        {
            ObscuredPrefs.SetInt(MISSION_MAIN_REWARD_KEY + PrefsUniqueKey, value);
        }
    }

    public bool Locked
    {
        get
        {
            if (this.missionSet.Locked)
            {
                return true;
            }

            if (this.missionType == ChallengeMission.Type.primary)
            {
                // A mission whose index equals the finished count is the next playable one. With
                // count 3, index 3 is unlocked but not finished, and index 4 is locked.
                return this.missionSet.CurrentPrimary < this.missionIndex;
            }
            if (this.missionType == ChallengeMission.Type.specOp)
            {
                return this.missionSet.CurrentSpecops < this.missionIndex;
            }
            if (this.missionType == ChallengeMission.Type.sniper)
            {
                return this.missionSet.CurrentSniper < this.missionIndex;
            }
            if (this.missionType == ChallengeMission.Type.boss)
            {
                return !this.missionSet.specOps.Last().Finished;			//El boss solo se libera cuando se completa el ultimo specOp
            }
            return false;
        }
        set
        {
            if (!value)
            {
                if (this.missionType == ChallengeMission.Type.primary)
                {
                    // Unlocking raises the counter only to the mission's own index, so the mission
                    // becomes playable without being marked finished.
                    this.missionSet.CurrentPrimary = Mathf.Max(this.missionIndex, this.missionSet.CurrentPrimary);
                }
                else if (this.missionType == ChallengeMission.Type.specOp)
                {
                    this.missionSet.CurrentSpecops = Mathf.Max(this.missionIndex, this.missionSet.CurrentSpecops);
                }
                else if (this.missionType == ChallengeMission.Type.sniper)
                {
                    this.missionSet.CurrentSniper = Mathf.Max(this.missionIndex, this.missionSet.CurrentSniper);
                }
            }
            else
            {
                Debug.LogError("Cannot lock mission using this property");
            }
        }
    }

    public bool IsItFirstUnlock
    {
        // This reports true only while the mission is unlocked and the stored flag, which defaults
        // to true, has not been cleared.
        get { return !this.Locked && PersistentData.GetBool(MISSION_FIRST_UNLOCK_KEY + PrefsUniqueKey, true, PersistentData.StartTrackMode.encrypted); }
        set 
        { 
          PersistentData.SetBool(MISSION_FIRST_UNLOCK_KEY + PrefsUniqueKey, value, true);
          PersistentData.Save();
        }
    }

    /// <summary>
    /// To prevent animations trigger on every mission complete dialog
    /// </summary>
    public bool AnimatedOnComplete
    {
        // The flag is stored as 1 or 0, and a missing key reads as false.
        get { return PlayerPrefs.GetInt(MISSION_ANIMATED_ON_COMPLETE_KEY + PrefsUniqueKey, 0) == 1; }
        set { PlayerPrefs.SetInt(MISSION_ANIMATED_ON_COMPLETE_KEY + PrefsUniqueKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    #endregion
}
