/*
 * Keeps the game's platform achievements in step with local progress. A static table maps each
 * AchievementKeys value to a platform id, an ObscuredPrefs key, a reward and a step count.
 * One-step achievements are reported through Social.ReportProgress. Counted ones are first
 * gathered in memory by IncrementAchievement and then sent in batches through Play Games by
 * IncrementAchievementFromCache. Progress the platform did not accept is kept in ObscuredPrefs and
 * replayed by RestoreAchievements; a sync first downloads platform progress, turns it back into
 * step counts and merges it into those prefs. Downloaded data and descriptions sit in static
 * arrays guarded by in-progress flags, and each reward claim is recorded in an encrypted flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;

using GooglePlayGames;

using UnityEngine.SocialPlatforms;

public static class AchievementManager
{
    /// <summary>
    /// One table entry. Its platform id links it to downloaded IAchievement data, and stepsRequired
    /// turns platform percentages into step counts during sync.
    /// </summary>
    public class Achievement
    {
        public AchievementKeys key;
        public string id;
        /// <summary>
        /// ObscuredPrefs key for progress the platform has not accepted: 100 or 0 for one-step
        /// entries, a pending step count for counted ones. The claim flag key is also built from
        /// it.
        /// </summary>
        public string prefsKey;
        public TaskReward reward;
        public int stepsRequired;
        /// <summary>
        /// Steps added since the last batch report. This class never writes them to prefs until a
        /// report fails.
        /// </summary>
        public int cachedIncrement;

        public Achievement(AchievementKeys key, string id, string prefsKey, TaskReward reward, int stepsRequired = 1)
        {
            this.key = key;
            this.key = key;
            this.id = id;
            this.prefsKey = prefsKey;
            this.reward = reward;
            this.stepsRequired = stepsRequired;
        }

        /// <summary>
        /// Returns the pending steps and resets them to zero, so each step is handed out only once.
        /// </summary>
        public int GetCachedIncrement()
        {
            var n = cachedIncrement;
            cachedIncrement = 0;
            return n;
        }
    }
    #region IDs & Keys
    /// <summary>
    /// Platform achievement ids. Every lookup by key and every match against downloaded data goes
    /// through these.
    /// </summary>
    const string kill50Id = "CgkI-MfCxZ0bEAIQBQ";
    const string kill100Id = "CgkI-MfCxZ0bEAIQBg";
    const string kill500Id = "CgkI-MfCxZ0bEAIQBw";

    const string stars20Id = "CgkI-MfCxZ0bEAIQHA";
    const string stars100Id = "CgkI-MfCxZ0bEAIQHQ";
    const string stars500Id = "CgkI-MfCxZ0bEAIQHg";

    const string headshot50Id = "CgkI-MfCxZ0bEAIQDQ";
    const string headshot100Id = "CgkI-MfCxZ0bEAIQDg";
    const string headshot500Id = "CgkI-MfCxZ0bEAIQDw";

    const string tutorialCompletedId = "CgkI-MfCxZ0bEAIQAQ";
    const string firstSpecialOpsCompletedId = "CgkI-MfCxZ0bEAIQAg";
    const string harbourCompletedId = "CgkI-MfCxZ0bEAIQAw";
    const string metroCompletedId = "CgkI-MfCxZ0bEAIQBA";
    const string desertCompletedId = "CgkI-MfCxZ0bEAIQIw";

    const string enemyHelmetId = "CgkI-MfCxZ0bEAIQFQ";
    const string enemyBazookaId = "CgkI-MfCxZ0bEAIQFg";
    const string enemyGrenadeId = "CgkI-MfCxZ0bEAIQFw";
    const string enemyShieldId = "CgkI-MfCxZ0bEAIQGA";
    const string enemyCommanderId = "CgkI-MfCxZ0bEAIQGQ";
    const string enemyKamikazeId = "CgkI-MfCxZ0bEAIQGg";

    /// <summary>
    /// Each value has exactly one entry in availableAchievements. The First lookups below rely on
    /// that and would throw for a key without one.
    /// </summary>
    public enum AchievementKeys
    { 
        kill50=0, kill100, kill500, stars20, stars100, 
        stars500, headshot50, headshot100, headshot500,
        tutorialCompleted, firstSpecialOpsCompleted, harbourCompleted, metroCompleted, enemyHelmetUnlocked, enemyBazookaUnlocked, 
        enemyGrenadeUnlocked, enemyShieldUnlocked, enemyCommanderUnlocked, enemyKamikazeUnlocked, desertCompleted
    }


    #endregion
    
    /// <summary>
    /// Percent values passed to ReportProgress: 100 unlocks and 0 only reveals. The same numbers
    /// are stored as fallbacks and compared again on restore.
    /// </summary>
    const float unlockProgressValue = 100f;
    const float revealProgressValue = 0f;
    //Contains data about all available achievements
    public static List<Achievement> availableAchievements = new List<Achievement>
    {
        #region KILLS
        new Achievement(AchievementKeys.kill50, kill50Id, "unsavedKills50Key", new CoinAchievementTaskReward(100*2), 50),
        new Achievement(AchievementKeys.kill100, kill100Id, "unsavedKills100Key", new CoinAchievementTaskReward(250*2), 100),
        new Achievement(AchievementKeys.kill500, kill500Id, "unsavedKills500Key", new EaglesAchievementTaskReward(5), 500),
        #endregion
        #region STARS
        new Achievement(AchievementKeys.stars20, stars20Id, "unsavedStars20Key", new CoinAchievementTaskReward(100*2), 20),
        new Achievement(AchievementKeys.stars100, stars100Id, "unsavedStars100Key", new CoinAchievementTaskReward(250*2), 100),
        new Achievement(AchievementKeys.stars500, stars500Id, "unsavedStars500Key", new EaglesAchievementTaskReward(5), 500),
        #endregion
        #region HEADSHOTS
        new Achievement(AchievementKeys.headshot50, headshot50Id, "unsavedHeadshots50Key", new CoinAchievementTaskReward(100*2), 50),
        new Achievement(AchievementKeys.headshot100, headshot100Id, "unsavedHeadshots100Key", new CoinAchievementTaskReward(250*2), 100),
        new Achievement(AchievementKeys.headshot500, headshot500Id, "unsavedHeadshots500Key", new EaglesAchievementTaskReward(5), 500),
        #endregion
        #region PROGRESS
        new Achievement(AchievementKeys.tutorialCompleted, tutorialCompletedId, "unsavedTutorialCompletedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.firstSpecialOpsCompleted, firstSpecialOpsCompletedId, "unsavedFirstSpecialOpsCompletedKey", new CoinAchievementTaskReward(300), 1),
        new Achievement(AchievementKeys.harbourCompleted, harbourCompletedId, "unsavedHarbourCompletedKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.metroCompleted, metroCompletedId, "unsavedMetroCompletedKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.desertCompleted, desertCompletedId, "unsavedDesertCompletedKey", new EaglesAchievementTaskReward(5), 1),
        #endregion
        #region ENEMIES UNLOCKED
        new Achievement(AchievementKeys.enemyHelmetUnlocked, enemyHelmetId, "unsavedEnemyHelmetUnlockedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.enemyBazookaUnlocked, enemyBazookaId, "unsavedEnemyBazookaUnlockedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.enemyGrenadeUnlocked, enemyGrenadeId, "unsavedEnemyGrenadeUnlockedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.enemyShieldUnlocked, enemyShieldId, "unsavedEnemyShieldUnlockedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.enemyCommanderUnlocked, enemyCommanderId, "unsavedEnemyCommanderUnlockedKey", new CoinAchievementTaskReward(200), 1),
        new Achievement(AchievementKeys.enemyKamikazeUnlocked, enemyKamikazeId, "unsavedEnemyKamikazeUnlockedKey", new CoinAchievementTaskReward(200), 1),
        #endregion
    };

    /// <summary>
    /// Last result of Social.LoadAchievements; it stays null until the first load completes.
    /// </summary>
    static IAchievement[] achievementsData;

    /// <summary>
    /// True from the load request until its callback runs. GetAchievementData returns null
    /// meanwhile.
    /// </summary>
    public static bool IsDownloadingAchievementsData { get; private set; }
    static IAchievementDescription[] achievementsDescriptions;

    public static bool IsDownloadingAchievementsDescriptions { get; private set; }

    #region HELPERS_TO_UNITY_SOCIALAPI
    /// <summary>
    /// Reports the unlock and falls back to storing 100 (0 for a reveal) under the prefs key. The callback may run
    /// after the check below, so a local copy can be written even when the report later succeeds;
    /// replaying it only unlocks or reveals again.
    /// </summary>
    public static void UnlockAchievement(AchievementKeys achievement, bool onlyReveal = false)
    {
        var failure = true;
        if (SocialManager.IsSignedIn)
            Social.ReportProgress(GetAchievementId(achievement), onlyReveal ? revealProgressValue : unlockProgressValue, (success) => { if (success) failure = false; });
        if (failure)
        {
            var prefsKey = GetAchievementPrefsKey(achievement);
            // Stored as 100 or 0 so that RestoreAchievement can tell an unlock from a reveal.
            ObscuredPrefs.SetInt(prefsKey, (int)(onlyReveal ? revealProgressValue : unlockProgressValue));
        }
    }

    /// <summary>
    /// Counts completed, unclaimed achievements after a fresh download. When the player is not
    /// signed in, nothing starts and onDownloaded is never called.
    /// </summary>
    public static void GetAchievementsToClaimCount(MonoBehaviour coroutineRunner, Action<int> onDownloaded)
    {
        if (SocialManager.IsSignedIn)
            coroutineRunner.StartCoroutine(UnclaimedAchievementsDownloadCoroutine(onDownloaded));
    }

    static IEnumerator UnclaimedAchievementsDownloadCoroutine(Action<int> onDownloaded)
    {
        {
            var achievementsToClaim = 0;
            DownloadAchievementsData();
            DownloadAchievementsDescriptions();

            // Resumes only after both load callbacks have cleared their flags.
            yield return new WaitWhile(() => IsDownloadingAchievementsData || IsDownloadingAchievementsDescriptions);

            for (var i = 0; i < availableAchievements.Count; i++)
            {
                var data = GetAchievementData(availableAchievements[i].key);
                // Entries missing from the downloaded data are skipped, as are those whose reward
                // flag is already set.
                if (data != null && !HasClaimedAchievementReward(availableAchievements[i].key) && data.completed)
                    achievementsToClaim++;
            }

            onDownloaded(achievementsToClaim);
        }

    }

    /// <summary>
    /// Runs on the shared CoroutineRunner, so callers need no MonoBehaviour of their own.
    /// </summary>
    public static void SyncIosAchievementProgress()
    {
        CoroutineRunner.Instance.StartCoroutine(SyncIosAchievementProgressCoroutine());
    }

    static IEnumerator SyncIosAchievementProgressCoroutine()
    {
        {
            DownloadAchievementsData();
            DownloadAchievementsDescriptions();

            yield return new WaitWhile(() => IsDownloadingAchievementsData || IsDownloadingAchievementsDescriptions);

            for (var i = 0; i < availableAchievements.Count; i++)
            {
                var achievementProgress = GetAchievementData(availableAchievements[i].key);

                if (achievementProgress == null)
                    continue;

                // Looks the entry up again by the downloaded id. It resolves to the same entry,
                // because all ids in the table differ.
                var achievementEntry = availableAchievements.FirstOrDefault(x => x.id == achievementProgress.id);

                if (achievementEntry == null)
                    continue;

                // Converts the platform percentage to steps, rounding down: kill500 at 10% gives
                // floor(500 * 10 / 100) = 50.
                var value = Mathf.FloorToInt(achievementEntry.stepsRequired * (float)achievementProgress.percentCompleted / unlockProgressValue);
                var currentValue = ObscuredPrefs.GetInt(achievementEntry.prefsKey);
                // Local progress is only ever raised, never lowered, and zero results are not
                // written.
                if (value > 0 && value > currentValue)
                    ObscuredPrefs.SetInt(achievementEntry.prefsKey, value);
            }
        }

        // Replays the merged prefs so anything not yet on the platform is queued or reported
        // again.
        RestoreAchievements();
    }

    public static string GetAchievementId(AchievementKeys key)
    {
        return availableAchievements.First(x => x.key == key).id;
    }

    public static string GetAchievementPrefsKey(AchievementKeys key)
    {
        return  availableAchievements.First(x => x.key == key).prefsKey;
    }

    public static TaskReward GetAchievementReward(AchievementKeys key)
    {
        return availableAchievements.First(x => x.key == key).reward;
    }

    public static Achievement GetAchievement(AchievementKeys key)
    {
        return availableAchievements.First(x => x.key == key);
    }


    #endregion

    //Opens achievement screen, tries to sign in if player is not
    public static void ShowAchievements()
    {
        if (SocialManager.IsSignedIn)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            SocialManager.SignIn(SocialManager.ShowAchievementsOnSignIn);
        }
    }

    /// <summary>
    /// Sets the flag before the request, so readers get null data until
    /// OnAchievementsDataDownloaded runs.
    /// </summary>
    public static void DownloadAchievementsData()
    {
        IsDownloadingAchievementsData = true;
        Social.LoadAchievements(OnAchievementsDataDownloaded);
    }

    public static IAchievement GetAchievementData(AchievementKeys achievement)
    {
        if (IsDownloadingAchievementsData || achievementsData == null)
        {
            return null;
        }
        else
        {
            // Matches by platform id; returns null if the platform sent no entry for it.
            return achievementsData.FirstOrDefault(x => x.id == GetAchievementId(achievement));
        }
    }

    static void OnAchievementsDataDownloaded(IAchievement[] downloadedAchievements)
    {
        IsDownloadingAchievementsData = false;
        achievementsData = downloadedAchievements;
    }

    /// <summary>
    /// Follows the same pattern as DownloadAchievementsData, for the descriptions read through
    /// GetAchievementDescription.
    /// </summary>
    public static void DownloadAchievementsDescriptions()
    {
        IsDownloadingAchievementsDescriptions = true;
        Social.LoadAchievementDescriptions(OnAchievementsDescriptionsDownloaded);
    }

    static void OnAchievementsDescriptionsDownloaded(IAchievementDescription[] downloadedAchievements)
    {
        IsDownloadingAchievementsDescriptions = false;
        achievementsDescriptions = downloadedAchievements;
    }

    public static IAchievementDescription GetAchievementDescription(AchievementKeys achievement)
    {
        if (IsDownloadingAchievementsDescriptions || achievementsDescriptions == null)
        {
            return null;
        }
        else
        {
            return achievementsDescriptions.FirstOrDefault(x => x.id == GetAchievementId(achievement));
        }
    }

    /// <summary>
    /// The claim flag is set before Claim runs, so repeated calls grant the reward only once.
    /// </summary>
    public static void ClaimAchievementReward(AchievementKeys achievement)
    {
        // The flag key is the achievement's prefs key with a prefix; HasClaimedAchievementReward
        // builds the same string.
        var prefsKey = "achievementIsClaimed_" + GetAchievementPrefsKey(achievement);
        if (!PersistentData.GetBool(prefsKey, false, PersistentData.StartTrackMode.encrypted))
        {
            PersistentData.SetBool(prefsKey, true, true);
            GetAchievementReward(achievement).Claim(achievement.ToString());
        }
    }

    public static bool HasClaimedAchievementReward(AchievementKeys achievement)
    {
        var prefsKey = "achievementIsClaimed_" + GetAchievementPrefsKey(achievement);
        return PersistentData.GetBool(prefsKey, false, PersistentData.StartTrackMode.encrypted);
    }

    #region Incremental Achievements
    /// <summary>
    /// Adds the unsent steps to any count already stored, so failed batches add up: 3 stored plus 5
    /// failing gives 8.
    /// </summary>
    static void OnAchievementReportFailure(AchievementKeys achievement, int value = 1)
    {
        var prefsKey = GetAchievementPrefsKey(achievement);
        if (ObscuredPrefs.HasKey(prefsKey))
            ObscuredPrefs.SetInt(prefsKey, ObscuredPrefs.GetInt(prefsKey) + value);
        else
            ObscuredPrefs.SetInt(prefsKey, value);
    }

    /// <summary>
    /// Only adds to the in-memory cache. Nothing reaches the platform until
    /// IncrementAchievementFromCache runs for this key.
    /// </summary>
    public static void IncrementAchievement(AchievementKeys achievement, int value = 1)
    {
        GetAchievement(achievement).cachedIncrement += value;
    }

    public static void IncrementAchievementFromCache(AchievementKeys achievement)
    {
        // When the player is signed out, the cache is left intact for a later call.
        if (!SocialManager.IsSignedIn) 
            return;

        // Drains the cache before the request, so steps added while it is in flight start a new
        // batch.
        var achievementCache = GetAchievement(achievement).GetCachedIncrement();
        if (achievementCache <= 0) 
            return;

        GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(GetAchievementId(achievement), achievementCache, 
            new Action<bool>((success) => 
            { 
                // On failure the drained steps go to prefs, where RestoreIncrementalAchievement
                // later moves them back into the cache.
                if (!success) 
                    OnAchievementReportFailure(achievement, achievementCache);
            })
        );
    }

    #endregion

    #region Restoration

    /// <summary>
    /// Replays stored fallbacks: counted entries are moved into the in-memory cache, and one-step
    /// entries are reported again.
    /// </summary>
    public static void RestoreAchievements()
    {
        RestoreIncrementalAchievement(AchievementKeys.kill50);
        RestoreIncrementalAchievement(AchievementKeys.kill100);
        RestoreIncrementalAchievement(AchievementKeys.kill500);

        RestoreIncrementalAchievement(AchievementKeys.stars20);
        RestoreIncrementalAchievement(AchievementKeys.stars100);
        RestoreIncrementalAchievement(AchievementKeys.stars500);

        RestoreIncrementalAchievement(AchievementKeys.headshot50);
        RestoreIncrementalAchievement(AchievementKeys.headshot100);
        RestoreIncrementalAchievement(AchievementKeys.headshot500);

        RestoreAchievement(AchievementKeys.tutorialCompleted);
        RestoreAchievement(AchievementKeys.firstSpecialOpsCompleted);
        RestoreAchievement(AchievementKeys.harbourCompleted);
        RestoreAchievement(AchievementKeys.metroCompleted);
        RestoreAchievement(AchievementKeys.desertCompleted);
        RestoreAchievement(AchievementKeys.enemyHelmetUnlocked);
        RestoreAchievement(AchievementKeys.enemyBazookaUnlocked);
        RestoreAchievement(AchievementKeys.enemyGrenadeUnlocked);
        RestoreAchievement(AchievementKeys.enemyShieldUnlocked);
        RestoreAchievement(AchievementKeys.enemyCommanderUnlocked);
        RestoreAchievement(AchievementKeys.enemyKamikazeUnlocked);


        // Persists the counters zeroed by RestoreIncrementalAchievement.
        ObscuredPrefs.Save();
    }

    static void RestoreAchievement(AchievementKeys achievement)
    {
        if (ObscuredPrefs.HasKey(GetAchievementPrefsKey(achievement)))
        {
            var value = (float)ObscuredPrefs.GetInt(GetAchievementPrefsKey(achievement));
            // A stored 100 unlocks. Any other value, such as the 0 left by a reveal, only reveals.
            UnlockAchievement(achievement, !Mathf.Approximately(value, unlockProgressValue));
        }
    }

    static void RestoreIncrementalAchievement(AchievementKeys achievement)
    {
        if (ObscuredPrefs.HasKey(GetAchievementPrefsKey(achievement)))
        {
            var value = ObscuredPrefs.GetInt(GetAchievementPrefsKey(achievement));
            // Only positive counts are queued. The slot is zeroed either way, so the same steps
            // are not replayed twice.
            if (value > 0)
                IncrementAchievement(achievement, value);
            ObscuredPrefs.SetInt(GetAchievementPrefsKey(achievement), 0);
        }
    }

    #endregion
}
