/*
 * Describes one world's mission set as a Unity ScriptableObject and tracks the player's progress
 * through it. When the asset loads, OnEnable stamps each mission with its position in its list,
 * its type and a link back to this set. Progress counters live in PersistentData and ObscuredPrefs
 * under keys built from UniqueKey and the constants below, so each set keeps its own progress. The
 * getters, progress ratios and UnlockNextMission all read and clamp those counters. Survival
 * missions are handed out from a shuffled queue that spreads consecutive picks across different
 * scenes.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galnovia;

public class ChallengeMissionSet : ScriptableObject 
{
    /// <summary>
    /// These four prefixes go before UniqueKey in the stored key, while the four suffixes below go
    /// after it, so a rename must keep each key's word order.
    /// </summary>
    public const string WORLD_UNCOVERED_KEY = "world_uncovered_";
    public const string BUNDLE_DOWNLOADED = "bundle_downloaded_";
    public const string MISSION_SET_LOCK_KEY = "challenge_mission_set_locked_";
    public const string MISSION_SURVIVAL_FINISHED_KEY = "challenge_mission_survival_finished_";

    public const string BOSS_COMPLETED_PREFS_KEY = "ChallengeMissionSet.BossCompleted";
    public const string CURRENT_PRIMARY_PREFS_KEY = "ChallengeMissionSet.CurrentPrimary";
    public const string CURRENT_SPEC_OPS_PREFS_KEY = "ChallengeMissionSet.CurrentSpecops";
    public const string CURRENT_SNIPER_PREFS_KEY = "ChallengeMissionSet.CurrentSniper";

    public string uniqueKey;
    public string missionSetName;
    public string missionNameLocalizationKey;
    public string missionViewName;
    /// <summary>
    /// Links the sets into a chain; Locked reads only the previous set, and a set with no previous
    /// set is never locked.
    /// </summary>
    public ChallengeMissionSet previousMissionSet;
    public ChallengeMissionSet nextMissionSet;
    public int survivalRewardForKills;
    public int rewardForKillsInMissions;
    public int weaponTier;
    public World world;
    public string resourcesBundleName;
    public string[] loadingScreenTextures;
    public string mapScreenTexture;
    public string lockScreenTexture;
    public string bossIconSpriteName;

    // Missions
    public List<ChallengeMission> missions = new List<ChallengeMission>();
    public List<ChallengeMission> survival = new List<ChallengeMission>();
    public List<ChallengeMission> specOps = new List<ChallengeMission>();
    public List<ChallengeMission> boss = new List<ChallengeMission>();
    public List<ChallengeMission> sniper = new List<ChallengeMission>();
    public List<ChallengeMission> shootingRange = new List<ChallengeMission>();

    /// <summary>
    /// Defaults to NO_POPUP, so a set shows no tutorial popup on first unlock unless the asset
    /// picks one.
    /// </summary>
    public MenuTutorialPopup.MenuTutorialPopupType popupOnFirstUnlock = MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP;
    
    public int rewardForStar = 100;

    [Tooltip("World is unavailable in release build but playable in developer versions")]
    [SerializeField] private bool isPlayableInDevelopment;
    [Tooltip("World is unavailable in release build but playable in developer versions")]
    public bool IsBundled = true;

    [Tooltip("World is unavailable in release build")]
    [SerializeField] private bool isWorldPreview;
    public bool IsWorldPreview
    {
        get { return isWorldPreview; }
    }

    public enum World
    {
        harbor,
        metro,
        desert,
        siberia
    }
    /// <summary>
    /// Unity runs this when the asset loads, so the indices, types and back-links are set before
    /// any other code reads the missions.
    /// </summary>
    public void OnEnable()
    {
        AssignMissionIndices();
        AssignMissionTypes();
    }
    /// <summary>
    /// Numbers each list on its own, so a primary mission and a sniper mission can both have index
    /// 0; null and empty lists are skipped.
    /// </summary>
    private void AssignMissionIndices()
    {
        if (missions != null && missions.Count > 0)
        {
            SetIndicesForMissions(missions);
        }
        if (specOps != null && specOps.Count > 0)
        {
            SetIndicesForMissions(specOps);
        }
        if (boss != null && boss.Count > 0)
        {
            SetIndicesForMissions(boss);
        }
        if (survival != null && survival.Count > 0)
        {
            SetIndicesForMissions(survival);
        }
        if (sniper != null && sniper.Count > 0)
        {
            SetIndicesForMissions(sniper);
        }
        if (shootingRange != null && shootingRange.Count > 0)
        {
            SetIndicesForMissions(shootingRange);
        }
    }

    /// <summary>
    /// Counts over GetAllMissions, so survival and shooting-range missions are included as well as
    /// the four tracked categories.
    /// </summary>
    public int GetFinishedMissionsCount()
    {
        return GetAllMissions().Count(x => x.Finished);
    }

    public int GetFinishedPrimaryCount()
    {
        return missions.Count(x => x.Finished);
    }

    public int GetFinishedSpecCount()
    {
        return specOps.Count(x => x.Finished);
    }

    public int GetFinishedSniperCount()
    {
        return sniper.Count(x => x.Finished);
    }

    public int GetFinishedBossCount()
    {
        return boss.Count(x => x.Finished);
    }

    /// <summary>
    /// Builds a new list on every call, in the order specOps, survival, primary, boss, sniper,
    /// shooting range, and skips any null list.
    /// </summary>
    public List<ChallengeMission> GetAllMissions()
    {
        List<ChallengeMission> missionList = new List<ChallengeMission>();
        if (specOps != null)
        {
            missionList.AddRange(specOps);
        }
        if (survival != null)
        {
            missionList.AddRange(survival);
        }
        if (missions != null)
        {
            missionList.AddRange(missions);
        }
        if (boss != null)
        {
            missionList.AddRange(boss);
        }
        if (sniper != null)
        {
            missionList.AddRange(sniper);
        }
        if (shootingRange != null)
        {
            missionList.AddRange(shootingRange);
        }
        return missionList;
    }

    private void SetIndicesForMissions(List<ChallengeMission> missionList)
    {
        int missionCount = missionList.Count;
        for (int missionIndex = 0; missionIndex < missionCount; missionIndex++)
        {
            missionList[missionIndex].missionIndex = missionIndex;
        }
    }

    private void AssignMissionTypes()
    {
        SetMissionTypeAndWorld(missions, ChallengeMission.Type.primary);
        SetMissionTypeAndWorld(survival, ChallengeMission.Type.survival);
        SetMissionTypeAndWorld(specOps, ChallengeMission.Type.specOp);
        SetMissionTypeAndWorld(boss, ChallengeMission.Type.boss);
        SetMissionTypeAndWorld(sniper, ChallengeMission.Type.sniper);
        SetMissionTypeAndWorld(shootingRange, ChallengeMission.Type.shootingRange);
    }

    /// <summary>
    /// Also sets missionSet to this, so each mission can find its owning set after load.
    /// </summary>
    private void SetMissionTypeAndWorld(List<ChallengeMission> missionList, ChallengeMission.Type type)
    {
        int missionCount = missionList.Count;
        for (int i = 0; i < missionCount; i++)
        {
            missionList[i].missionType = type;
            missionList[i].missionSet = this;
        }
    }

    /// <summary>
    /// Falls back to the asset's name when the serialized key is null or empty, and caches that
    /// name in the field. The setter ignores null or empty values, so the key can never be cleared.
    /// </summary>
    public string UniqueKey
    {
        get 
        {
            if (string.IsNullOrEmpty(uniqueKey))
            {
                uniqueKey = name;            
            }
            return uniqueKey; 
        }
        set 
        {
            if (!string.IsNullOrEmpty(value))
            {
                uniqueKey = value;
            }
        }
    }

    // BossCompleted
    public bool BossCompleted
    {
        // Locked on the next set in the chain reads this value, so setting it opens the following
        // world.
        get
        {
            return PersistentData.GetBool(UniqueKey + BOSS_COMPLETED_PREFS_KEY, false, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetBool(UniqueKey + BOSS_COMPLETED_PREFS_KEY, value, true);
        }
    }

    // CurrentMission
    public int CurrentPrimary
    {
        // Holds how many primary missions are done, which is also the index of the next one. It
        // ranges from 0 to missions.Count, because UnlockNextMission clamps it.
        get
        {
            return PersistentData.GetInt(UniqueKey + CURRENT_PRIMARY_PREFS_KEY, 0, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetInt(UniqueKey + CURRENT_PRIMARY_PREFS_KEY, value, true);
        }
    }

    // CurrentMissionSniper
    public int CurrentSniper
    {
        get
        {
            return PersistentData.GetInt(UniqueKey + CURRENT_SNIPER_PREFS_KEY, 0, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetInt(UniqueKey + CURRENT_SNIPER_PREFS_KEY, value, true);
        }
    }

    // CurrentMissionSpecOps
    public int CurrentSpecops
    {
        get
        {
            return PersistentData.GetInt(UniqueKey + CURRENT_SPEC_OPS_PREFS_KEY, 0, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetInt(UniqueKey + CURRENT_SPEC_OPS_PREFS_KEY, value, true);
        }
    }

    public bool IsWorldUncovered
    {
        // The getter always returns true; the setter still writes the flag and saves at once.
        get { return true; }
        set
        {
            PersistentData.SetBool(WORLD_UNCOVERED_KEY + UniqueKey, value, true);
            PersistentData.Save();
        }
    }

    public bool IsBundleDownloaded
    {
        // Stored through ObscuredPrefs, not PersistentData, and saved right away on every set.
        get { return ObscuredPrefs.GetBool(BUNDLE_DOWNLOADED + UniqueKey, false); }
        set 
        {
            ObscuredPrefs.SetBool(BUNDLE_DOWNLOADED + UniqueKey, value);
            ObscuredPrefs.Save();
        }
    }

    public bool Locked
    {
        // Uses Unity's object-to-bool check, so a missing previous set leaves this set unlocked.
        get { return previousMissionSet && !previousMissionSet.BossCompleted; }
    }

    public int SurvivalMissionFinishedCount
    {
        get
        {
            return PersistentData.GetInt(MISSION_SURVIVAL_FINISHED_KEY + UniqueKey, 0, PersistentData.StartTrackMode.encrypted);
        }
    }

    /// <summary>
    /// Takes the largest recommended power from the primary, sniper, spec ops and boss lists;
    /// survival and shooting range are left out.
    /// </summary>
    public int HighestRecommendedWeaponPower()
    {
        return Mathf.Max(
        HighestRecommendedWeaponPower(missions),
        HighestRecommendedWeaponPower(sniper),
        HighestRecommendedWeaponPower(specOps),
        HighestRecommendedWeaponPower(boss));

    }
    /// <summary>
    /// The parameter hides the missions field here; an empty list gives 0.
    /// </summary>
    public int HighestRecommendedWeaponPower(List<ChallengeMission> missions)
    {
        int power = 0;
        foreach (var mission in missions)
        {
            power = Mathf.Max(mission.RecommendedWeaponPower, power);
        }
        return power;
    }

    /// <summary>
    /// Reads, adds one and writes back, so each call adds exactly one finished survival run.
    /// </summary>
    public void UpdateSurvivalMissionFinishedCounter()
    {
        int count = SurvivalMissionFinishedCount + 1;
        PersistentData.SetInt(MISSION_SURVIVAL_FINISHED_KEY + UniqueKey, count, true);
    }

    /// <summary>
    /// Clamps to the last mission, so once all are done the last mission is still returned. With 5
    /// missions and CurrentPrimary at 5, index 4 is returned.
    /// </summary>
    public ChallengeMission GetCurrentMainMission()
    {
        if (missions.Count == 0)
        {
            return null;
        }
        return missions[Mathf.Min(CurrentPrimary, missions.Count - 1)];
    }

    public ChallengeMission GetCurrentSpecOpsMission()
    {
        if (specOps.Count == 0)
        {
            return null;
        }
        return specOps[Mathf.Min(CurrentSpecops, specOps.Count - 1)];
    }

    public ChallengeMission GetCurrentBossMission()
    {
        if (boss.Count == 0)
        {
            return null;
        }
        // Ignores stored progress and always returns the first boss mission.
        return boss.FirstOrDefault();
    }

    public ChallengeMission GetCurrentSniperMission()
    {
        if (sniper.Count == 0)
        {
            return null;
        }
        return sniper[Mathf.Min(CurrentSniper, sniper.Count - 1)];
    }

    public ChallengeMission GetSpecOpsMission(int pIndex)
    {
        // Returns null for an index at or past the end of the list.
        if (specOps.Count == 0 || pIndex >= specOps.Count)
        {
            return null;
        }
        return specOps[pIndex];
    }

    public float GetMainMissionProgress()
    {
        if (missions.Count == 0)
        {
            return 0;
        }
        // Reaches 1.0 only when every primary mission is done; for example, 3 of 4 gives 0.75.
        return (float)CurrentPrimary / (float)missions.Count;
    }

    public float GetSpecOpsProgress()
    {
        if (specOps.Count == 0)
        {
            return 0;
        }
        return (float)CurrentSpecops / (float)specOps.Count;
    }

    public float GetSniperProgress()
    {
        if (sniper.Count == 0)
        {
            return 0;
        }
        return (float)CurrentSniper / (float)sniper.Count;
    }
    public bool Completed
    {
        get
        {
            return BossCompleted;
        }
    }
    public bool AllPrimaryCompleted
    {
        get
        {
            // Uses >= because the counter is clamped to Count, not Count - 1, once the last
            // mission is done.
            return CurrentPrimary >= missions.Count;
        }
    }

    public bool AllSpecCompleted
    {
        get
        {
            return CurrentSpecops >= specOps.Count;
        }
    }

    public bool AllSniperCompleted
    {
        get
        {
            return CurrentSniper >= sniper.Count;
        }
    }

    /// <summary>
    /// Adds the three counters and divides by the combined size of the three lists. For example,
    /// counters 2, 1, 0 over lists of 4, 2, 2 give 3/8 = 0.375.
    /// </summary>
    public float GetWorldProgress()
    {
        return (float)(CurrentPrimary + CurrentSpecops + CurrentSniper) /
            (float)(missions.Count + specOps.Count + sniper.Count);
    }

    /// <summary>
    /// Matches the clamp in GetCurrentMainMission; an empty list gives -1.
    /// </summary>
    public int GetCurrentMainMissionIndex()
    {
        return Mathf.Min(CurrentPrimary, missions.Count - 1);
    }

    public int GetCurrentSpecOpsMissionIndex()
    {
        return Mathf.Min(CurrentSpecops, specOps.Count - 1);
    }

    public int GetCurrentSniperMissionIndex()
    {
        return Mathf.Min(CurrentSniper, sniper.Count - 1);
    }

    /// <summary>
    /// Compares SceneName against primary missions only, and returns int.MaxValue when none match.
    /// </summary>
    public int GetMissionIndexFromName(string name)
    {
        int index = 0;
        foreach (var mission in missions)
        {
            if (mission.SceneName == name)
            {
                return index;
            }
            ++index;
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Advances only the counter for the completed mission's type and clamps it at that list's
    /// size. Survival, boss and shooting-range missions change nothing here.
    /// </summary>
    public void UnlockNextMission(ChallengeMission completed)
    {
        if (completed.missionType == ChallengeMission.Type.primary)
        {
            CurrentPrimary = Mathf.Min(CurrentPrimary + 1, missions.Count);
        }
        else if (completed.missionType == ChallengeMission.Type.specOp)
        {
            CurrentSpecops = Mathf.Min(CurrentSpecops + 1, specOps.Count);
        }
        else if (completed.missionType == ChallengeMission.Type.sniper)
        {
            CurrentSniper = Mathf.Min(CurrentSniper + 1, sniper.Count);
        }
    }

    /// <summary>
    /// Queue of survival indices still to be handed out. It is private with no SerializeField, so
    /// Unity does not save it and it starts empty on each load.
    /// </summary>
    List<int> survivalDrawnIndices;

    /// <summary>
    /// Pops the front of the queue and draws a new round when the queue is empty, so every survival
    /// mission is used once before any repeats.
    /// </summary>
    public ChallengeMission GetSurvivalMission()
    {
        if (survival.Count > 0)
        {
            if (survivalDrawnIndices == null || survivalDrawnIndices.Count == 0)
            {
                survivalDrawnIndices = DrawIndicesForMissions(survival);
            }
            int currentSurvivalMissionIndex = survivalDrawnIndices[0];
            survivalDrawnIndices.RemoveAt(0);
            return survival[currentSurvivalMissionIndex];
        }
        return null;
    }

    /// <summary>
    /// Groups indices by scene, shuffles the order of the scenes, then makes passes over them. Each
    /// pass takes one random mission from every scene that still has missions left. Each list is
    /// counted as empty once, when its last entry is removed, so the loop ends when all lists are
    /// drained. Example: scene A holds 0, 1, 2 and scene B holds 3, in shuffled order B, A. The
    /// first pass gives 3 and then, say, 1; the next passes give 0 and 2, so the result is 3, 1, 0,
    /// 2.
    /// </summary>
    List<int> DrawIndicesForMissions(List<ChallengeMission> missions)
    {
        List<int> indeices = new List<int>();

        // These lists are built fresh on each call, so removing from them below does not touch the
        // missions.
        List<List<int>> indecisSortedByScenes = GetMissionsIndicesSortedByScene(missions);
        int sceneLists = indecisSortedByScenes.Count;

        int emptySceneLists = 0;

        List<int> shuffledSceneIndices = GetShuffledIndices(sceneLists);

        while (emptySceneLists != sceneLists)
        {
            List<int> currentIndexList;
            int currentMissionIndex;

            for (int i = 0; i < sceneLists; i++)
            {
                currentIndexList = indecisSortedByScenes[(shuffledSceneIndices[i])];
                if (currentIndexList.Count > 0)
                {
                    currentMissionIndex = UnityEngine.Random.Range(0, currentIndexList.Count);
                    indeices.Add(currentIndexList[currentMissionIndex]);
                    currentIndexList.RemoveAt(currentMissionIndex);
                    if (currentIndexList.Count <= 0)
                    {
                        emptySceneLists++;
                    }
                }
            }
        }

        return indeices;
    }

    /// <summary>
    /// Groups positions by SceneName, with groups in order of each scene's first appearance.
    /// Missions [X, Y, X] give [[0, 2], [1]].
    /// </summary>
    List<List<int>> GetMissionsIndicesSortedByScene(List<ChallengeMission> missions)
    {
        List<List<int>> indeces = new List<List<int>>();
        int missionCount = missions.Count;
        List<string> scenes = new List<string>();
        for (int i = 0; i < missionCount; i++)
        {
            ChallengeMission mission = missions[i];
            string missionScene = mission.SceneName;
            int sceneIndex = scenes.IndexOf(missionScene);
            if (sceneIndex == -1)
            {
                scenes.Add(missionScene);
                var sceneMissionIndices = new List<int>();
                sceneMissionIndices.Add(i);
                indeces.Add(sceneMissionIndices);
            }
            else
            {
                indeces[sceneIndex].Add(i);
            }
        }

        return indeces;
    }
    /// <summary>
    /// Fills 0..count-1, then swaps each slot with a random slot anywhere in the list. The result
    /// is always a permutation of those numbers.
    /// </summary>
    List<int> GetShuffledIndices(int count)
    {
        List<int> indeces = new List<int>();
        for (int i = 0; i < count; i++)
        {
            indeces.Add(i);
        }

        int first;
        int second;
        for (int j = 0; j < count; j++)
        {
            first = indeces[j];
            second = UnityEngine.Random.Range(0, count);
            indeces[j] = indeces[second];
            indeces[second] = first;
        }

        return indeces;
    }

    /// <summary>
    /// Checks all six lists in turn and returns true at the first list that holds the mission.
    /// </summary>
    public bool ContainsMission(ChallengeMission pMission)
    {
        if (missions.Contains(pMission))
        {
            return true;
        }

        if (specOps.Contains(pMission))
        {
            return true;
        }

        if (survival.Contains(pMission))
        {
            return true;
        }

        if (boss.Contains(pMission))
        {
            return true;
        }

        if (sniper.Contains(pMission))
        {
            return true;
        }

        if (shootingRange.Contains(pMission))
        {
            return true;
        }

        return false;
    }
}
