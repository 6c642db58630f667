/*
 * Counts per-level combat statistics in a single persistent instance, fed by direct calls from
 * gameplay and by two events. Reset clears the counters for a new run. RefreshLastResults, which
 * PlayerDie also calls, copies a summary into static dictionaries that outlive the instance, then
 * adds the level's numbers to the lifetime totals and posts two leaderboards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityHelpers;

public class ScoreManager : MonoBehaviour
{
    /// <summary>
    /// Static, so other screens can still read the last summary after the level ends; the keys are
    /// the names added in RefreshLastResults.
    /// </summary>
    public static Dictionary<string, float> lastResults;
	public static Dictionary<string, string> lastWeapons;

    //level accumulators
    int shootCount;
    int hitCount;
    int missCount;
    int hostageHitCount;
    int headshotCount;
	int targetBoardHitCount;
	public int headshotKillCount;
    int killCount;
    int enemiesToKill;
    int rescueCount;
    int hostageKillCount;
    int disappearingEnemiesKillCount;
    int flyingObjectHitCount;
    int reloadCount;
    int reviveCount;
    int usedPowerupsCount;
    int usedMedikitCount;
    int usedDieHardCount;
    int usedKevlarCount;
    int usedMegaClipCount;
    int usedSlowMotionCount;
    int coinsCollected;
    int coinsCollectedEnemies;
	int coinsCollectedHostages;

	public int KillCount {get{return killCount;}}
	public int RescueCount {get{return rescueCount;}}
    
    public int CoinsCollected { get { return coinsCollected; } }
    public int CoinsCollectedEnemies { get { return coinsCollectedEnemies; } }
    public int CoinsCollectedHostages { get { return coinsCollectedHostages; } }


    public void RefreshLastResults()
    {
        // New dictionaries on every call, so Add never meets an existing key.
        lastResults = new Dictionary<string, float>();
		lastWeapons = new Dictionary<string, string>();
        lastResults.Add("CoinsCollectedEnemies", CoinsCollectedEnemies);
        lastResults.Add("CoinsCollectedHostages", CoinsCollectedHostages);
        lastResults.Add("CoinsCollected", CoinsCollected);
        lastResults.Add("KillCount", KillCount);
        lastResults.Add("HeadshotKillCount", headshotKillCount);
        lastResults.Add("RescueCount", RescueCount);
		lastWeapons.Add("PrimaryWeapon",weaponUsed);

		//proceed lifetime stats
		UserPreferences.LifetimeHeadshots += headshotKillCount;
		UserPreferences.LifetimeKills += killCount;
		UserPreferences.LifetimeHostagesRescued += rescueCount;
		UserPreferences.LifetimeHits += hitCount;
		UserPreferences.LifetimeMisses += missCount;
		
		LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeHeadshots, UserPreferences.LifetimeHeadshots);
		LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, UserPreferences.LifetimeKills);
    }
	
	public void CollectMedal()
	{
		// Each medal is worth one unit of hard currency.
		UserPreferences.HardCurrency++;
	}

	//unity things
    void Awake()
    {
        // A second copy moves the surviving instance under its own parent and destroys itself
        // before registering any events, so the handlers exist only on the survivor.
        if (instance != null)
        {
			instance.gameObject.transform.parent = gameObject.transform.parent;
            Destroy(gameObject);
			return;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }

        Evt<int>.Register("EnemiesPool.EnemiesPrespawned", SetEnemiesToKill);
        Evt.Register("PlayerWeapon.ShotMissed", Miss);
        instance = this;

    }

    void OnDestroy()
    {
        // Only the registered instance clears the static reference, so a destroyed duplicate
        // cannot null out the live one.
        if (instance == this)
        {
            instance = null;
        }

        Evt<int>.Unregister("EnemiesPool.EnemiesPrespawned", SetEnemiesToKill);
        Evt.Unregister("PlayerWeapon.ShotMissed", Miss);
    }

    public static ScoreManager Instance { get { return instance; } }

	/// <summary>
	/// enemiesToKill is left alone because it comes from the EnemiesPrespawned event; reviveCount
	/// survives unless cleanReviveCounter is true, so it keeps counting across Resets.
	/// </summary>
	public void Reset(bool cleanReviveCounter = false)
    {
        enemiesKillsGroups = new Hashtable();
		
		if (cleanReviveCounter)
		{
			reviveCount = 0;
		}

		shootCount = 0;
        hitCount = 0;
        missCount = 0;
        hostageHitCount = 0;
        headshotCount = 0;
		targetBoardHitCount = 0;
		
		headshotKillCount = 0;
        killCount = 0;
        hostageKillCount = 0;
        disappearingEnemiesKillCount = 0;
        flyingObjectHitCount = 0;
        reloadCount = 0;
        usedPowerupsCount = 0;
        usedMedikitCount = 0;
        usedDieHardCount = 0;
        usedMegaClipCount = 0;
        usedSlowMotionCount = 0;
        coinsCollected = 0;
        coinsCollectedEnemies = 0;
        coinsCollectedHostages = 0;
        rescueCount = 0;

		weaponUsed = string.Empty;
    }

    private static ScoreManager instance;

    void SetEnemiesToKill(int amount)
    {
        // Called through the EnemiesPrespawned event with the level's enemy total.
        enemiesToKill = amount;
    }

    public int LevelCompletion()
    {
        // Percent of pre-spawned enemies killed, truncated: 7 of 9 gives 77.7, returned as 77.
        // Relies on SetEnemiesToKill having run.
        return (int)((float)killCount / (float)enemiesToKill * 100);
    }

    public void ResetForLevelEnd()
    {

    }

    public void PlayerDie()
    {
		if (lastResults == null)
		{
			lastResults = new Dictionary<string, float>();
		}
		RefreshLastResults();
    }
	
    /// <summary>
    /// A flag, not a counter: one Resume undoes any number of Pause calls.
    /// </summary>
    public bool paused { get { return pause > 0; } }
    int pause = 0;
	
	public void Pause()
	{
		pause = 1;
	}
	
	public void Resume()
	{
		pause = 0;
	}

    #region Score management

    public void Reload()
    {
        reloadCount++;
    }

    public void Revive()
    {
        reviveCount++;
    }

    public void Shoot()
    {
        shootCount++;
    }

    public void Miss()
    {
        missCount++;
    }

    public void EnemyNormalHit()
    {
        hitCount++;
    }

    public void HeadshotHit()
    {
        hitCount++;
        headshotCount++;
    }

	public void TargetBoardHit()
	{
		// Target board hits are counted apart from hitCount, so they do not change the hit ratio.
		targetBoardHitCount++;
	}

    public void UsedPowerupMedikit()
    {
        usedPowerupsCount++;
        usedMedikitCount++;
    }

    public void UsedPowerupDieHard()
    {
        usedPowerupsCount++;
        usedDieHardCount++;
    }

    public void UsedPowerupKevlar()
    {
        usedPowerupsCount++;
        usedKevlarCount++;
    }

    public void UsedPowerupAswsomeAmmo()
    {
        usedPowerupsCount++;
        usedMedikitCount++;
    }

    public void UsedPowerupMegaClip()
    {
        usedPowerupsCount++;
        usedMegaClipCount++;
    }

    public void UsedPowerupSlowMotion()
    {
        usedPowerupsCount++;
        usedSlowMotionCount++;
    }

    public void UsedPowerupScoreBooster()
    {
        usedPowerupsCount++;
    }

    /// <summary>
    /// Helmet shots count as hits but not as headshots.
    /// </summary>
    public void HelmetshotHit()
    {
        hitCount++;
    }

    public void FlyingObjectHit()
    {
        flyingObjectHitCount++;
    }

    private Hashtable enemiesKillsGroups = new Hashtable();

    public void EnemyNormalKill(Enemy e)
    {
        AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill50, 1);
        AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill100, 1);
        AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill500, 1);
        
        killCount++;

        Evt<string>.Dispatch("GameAnalytics.MissionProgress", "killed enemy \"" + e.name + "\" nr " + killCount);

        if (e.scheduledForDisappear)
        {
            disappearingEnemiesKillCount++;
        }

        // Boxed ints in a Hashtable: the first kill in a group stores 1, and later kills unbox the
        // value, add one and store it again.
        if (enemiesKillsGroups.ContainsKey(e.statsGroupName))
        {
            enemiesKillsGroups[e.statsGroupName] = (int)(enemiesKillsGroups[e.statsGroupName]) + 1;
        }
        else
        {
            enemiesKillsGroups[e.statsGroupName] = 1;
        }
    }

    public void EnemyHeadshotKill(Enemy e)
    {
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot50, 1);
        AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot100, 1);
        AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot500, 1);
        
		// Goes through EnemyNormalKill, so a headshot kill also raises killCount and the kill
		// achievements, besides headshotKillCount.
		EnemyNormalKill(e);
        headshotKillCount++;
        Evt.Dispatch("EnemyHeadshotKill");
    }

    public void BossKill(Enemy e)
    {

    }

    public void HostageHit(Enemy e)
    {
        DDebug.Log("HostageHit", LogTags.defaultTag);
        hostageHitCount++;
    }

    public void HostageKill(Enemy e)
    {
        DDebug.Log("HostageKill", LogTags.defaultTag);
        hostageKillCount++;
        Evt.Dispatch("HostageKill");
    }

    public void HostageRescue(Enemy e)
    {
        rescueCount++;
    }

	private string weaponUsed = string.Empty; 
    public void WeaponUsed(string weaponName)
    {
        // Only the last name given is kept and reported as PrimaryWeapon.
        weaponUsed = weaponName;
    }

    private float GetHitRatio()
    {
        float hitRatio;
        // No shots gives 0 instead of dividing by zero; otherwise 3 hits from 4 shots give 0.75.
        if (shootCount == 0)
        {
            hitRatio = 0;
        }
        else
        {
            hitRatio = (float)hitCount / (float)shootCount;
        }
        return hitRatio;
    }

    private float GetHeadshotRatio()
    {
        float hitRatio;
        if (shootCount == 0)
        {
            hitRatio = 0;
        }
        else
        {
            // Uses shots fired, not hits, as the base.
            hitRatio = (float)headshotCount / (float)shootCount;
        }
        return hitRatio;
    }

    private float GetHeadshotKillRatio()
    {
        float hitRatio;
        // Share of kills that were headshots, or 0 when nothing was killed.
        if (killCount == 0)
        {
            hitRatio = 0;
        }
        else
        {
            hitRatio = (float)headshotKillCount / (float)killCount;
        }
        return hitRatio;
    }

    public float GetGameCompletion()
    {
        float gameCompletion = 0;
        float setCount = 0;

        // Average of GetWorldProgress over all mission sets, each weighted equally.
        foreach (var set in PersistentAssets.instance.allWorldsMissions.missionSets)
        {
            gameCompletion += set.GetWorldProgress();
            setCount++;
        }

        gameCompletion /= setCount;
        return gameCompletion;
    }

    #endregion
}
