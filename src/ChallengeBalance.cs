/*
 * Runs a challenge mission from setup to reward, living on a persistent singleton that survives
 * scene loads. LoadChallenge picks the enemy, thrower and global balance data and the tasks. A
 * 0.1-second polling coroutine and the "ChallengeTaskFinished" and "endBulletAnimation" events
 * both lead to CheckMainTask-style checks that end the mission once. MissionFinished pays rewards,
 * sends analytics and asks for a DeltaDNA engagement. The engagement response and the
 * summary-popup event can arrive in either order, and the shared fields _engageParameters and
 * _summaryPopupsDisplayed let whichever comes second process the response. ResetChallenge undoes
 * the setup and runs at the start of each load and on the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;
using DeltaDNA;

public class ChallengeBalance : UnityHelpers.MonoSingleton<ChallengeBalance>
{
    [HideInInspector]
    public BalanceEnemy balanceEnemy;
    [HideInInspector]
    public BalanceEnemy balanceThrower;
    [HideInInspector]
    public BalanceGlobal balanceGlobal;

    [HideInInspector]
    public TaskWithAmount currentTask;

    [HideInInspector]
    public bool forceGrenadeOrBazooka;
    [HideInInspector]
    public bool forceBazooka;
    [HideInInspector]
    public bool forceGrenade;

    public BalanceEnemy challengeBalance1;
    public BalanceEnemy challengeBalanceThrower1;
    public BalanceGlobal challengeBalanceGlobal1;
    public TaskWithAmount challengeTask1;

    public BalanceEnemy challengeBalance2;
    public BalanceEnemy challengeBalanceThrower2;
    public BalanceGlobal challengeBalanceGlobal2;
    public TaskWithAmount challengeTask2;

    public ChallengeMission currentMission;
    public ChallengeMissionSet currentSet;

    public Task mainTask;
    public Task bonusTask;

    public List<WeaponItem> survivalWeapons;

    public bool IsInChallengeMode;

    /// <summary>
    /// Latch that lets PlayerFinishedChallenge fire at most once per mission;
    /// LoadChallenge(mission, set) clears it, and the check paths and ForceMissionSuccess set it.
    /// </summary>
    bool mainTaskCheck;
    public bool ForceReward;

    /// <summary>
    /// Holds the newest polling coroutine so that StopCoroutine in MissionFinished and
    /// ResetChallenge ends the chain.
    /// </summary>
    private Coroutine mainTaskCheckCoroutine;

    /// <summary>
    /// Drops any pending engagement response and summary-popup state, so a later mission cannot
    /// process an earlier mission's response.
    /// </summary>
    private void ResetEngageSynchro()
    {
        Evt.Unregister("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", OnSummaryPopupsDisplayed);
        _engageParameters = null;
        _summaryPopupsDisplayed = false;
    }

    public void OnDisable()
    {
        ResetEngageSynchro();
    }

    public void OnEnable()
    {
        ResetEngageSynchro();
    }

    DeltaEngageParams _engageParameters;
    bool _summaryPopupsDisplayed;
    List<string> _missionsLostInThisSessionWithRequiredWeapon;
    List<string> _missionsLostInThisSessionWithoutRequiredWeapon;
    List<string> _missionsLostWithoutBoost;
    const int _SHOW_SUGGESTION_POPUP_COUNT = 2;
    string currentSceneName;

	// Use this for initialization
	public override void Init() {
        // Keeping the object across scenes keeps the sceneLoaded handler alive; OnDestroy removes
        // it.
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += LevelLoadedCallback;
        balanceEnemy = challengeBalance1;
        balanceThrower = challengeBalanceThrower1;
        balanceGlobal = challengeBalanceGlobal1;

        // Until a challenge is loaded, the first balance set and the grenade-or-bazooka flag are
        // the defaults.
        forceGrenadeOrBazooka = true;
	}
	
	/// <summary>
	/// Only 0 and 1 are handled; any other number leaves balances and currentTask null after
	/// ResetChallenge, so no task event is registered.
	/// </summary>
	public void LoadChallenge(int challengeNumber)
    {
        ResetChallenge();
        // Case 0 leaves forceGrenadeOrBazooka false because ResetChallenge cleared it; only case 1
        // sets it again.
        switch (challengeNumber)
        {
            case 0:
                balanceEnemy = challengeBalance1;
                balanceThrower = challengeBalanceThrower1;
                balanceGlobal = challengeBalanceGlobal1;
                currentTask = challengeTask1;

                break;
            case 1:
                balanceEnemy = challengeBalance2;
                balanceThrower = challengeBalanceThrower2;
                balanceGlobal = challengeBalanceGlobal2;
                currentTask = challengeTask2;
                forceGrenadeOrBazooka = true;
                break;
        }

        if (currentTask != null)
        {
            Evt.Register("ChallengeTaskFinished", ChallengeTaskFinished);
            currentTask.OnEnter();
        }
        IsInChallengeMode = true;
    }

    public void LoadChallenge(ChallengeMission mission, ChallengeMissionSet set)
    {
        ResetChallenge();
        balanceEnemy = mission.EnemiesBalance;
        balanceThrower = mission.ThrowersBalance;
        balanceGlobal = mission.globalBalance;

        currentTask = null;

        forceGrenadeOrBazooka = false;

        Enemy.ResetBossHp();

        currentMission = mission;

        // The mission's own set wins over the one passed in; when both are null, currentSet keeps
        // its earlier value.
        if (set != null)
        {
            currentSet = set;
        }

        if (mission.missionSet != null && mission.missionSet != set)
        {
            currentSet = mission.missionSet;
        }

        IsInChallengeMode = true;
        mainTask = mission.MainTask;
        if (mainTask != null)
        {
            mainTask.Reset(0);
            mainTask.OnEnter();
        }
        mainTaskCheck = false;
        Evt.Register("ChallengeTaskFinished", CheckMainTask);
        // Unregistering first keeps a second load from adding CheckMainTask to endBulletAnimation
        // twice.
        Evt.Unregister("endBulletAnimation", CheckMainTask);
        Evt.Register("endBulletAnimation", CheckMainTask);
        StartChecking();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        SceneManager.sceneLoaded -= LevelLoadedCallback;
    }

    private void StartChecking()
    {
        mainTaskCheckCoroutine = StartCoroutine(CheckTaskDelay());
    }

    /// <summary>
    /// Each pass checks once, waits 0.1 s, then starts a fresh coroutine, which replaces the stored
    /// handle before this one ends.
    /// </summary>
    private IEnumerator CheckTaskDelay()
    {
        // The main task ends the mission only when it is done, marked finishImmediately, and no
        // camera animation is playing.
        if (!CameraAnimations.anyIsPlaying && !mainTaskCheck && mainTask != null && mainTask.IsDone() && mainTask.finishImmediately)
        {
            mainTaskCheck = true;
            PlayerManager.instance.PlayerFinishedChallenge(1.5f);
        }
        yield return new WaitForSeconds(0.1f);
        StartChecking();
    }

    public void CheckMainTask()
    {
        // Like the polling check, a missing main task is skipped.
        if (CameraAnimations.anyIsPlaying == false && mainTaskCheck == false && mainTask != null && mainTask.IsDone() && mainTask.finishImmediately)
        {
            mainTaskCheck = true;
            PlayerManager.instance.PlayerFinishedChallenge(1.5f);
        }
    }

    /// <summary>
    /// Setting the latch first stops the polling and event checks from calling
    /// PlayerFinishedChallenge a second time.
    /// </summary>
    public void ForceMissionSuccess(float delay = 0f)
    {
        mainTaskCheck = true;
        PlayerManager.instance.PlayerFinishedChallenge(delay);
    }

    /// <summary>
    /// A missing main task counts as a failure and is logged as an error.
    /// </summary>
    public bool HasMissionFailed()
    {
        if (mainTask != null)
        {
            return !mainTask.IsDone();
        }
        else
        {
            DDebug.LogError("No main task specified!", LogTags.defaultTag);
            return true;
        }
    }

    public void MissionFinished()
    {
        if (currentTask)
        {
            currentTask.OnExit();
        }

        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot50);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot100);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot500);

        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill50);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill100);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill500);

        // Story mode missions? CheckStarsForMission().
        // Shooting Range mode missions? Do nothing.
        // Survival and Weapon Trial missions? CheckStarsForSurvival().
        if (currentMission.missionType != ChallengeMission.Type.shootingRange)
        {
            if (currentMission.IsSurvivalOrWeaponTrial)
            {
                currentMission.CheckStarsForSurvival();
                if (currentMission.missionType == ChallengeMission.Type.survival)
                {
                    UserPreferences.LifeTimeSurvivals++;
                }
                else
                {
                    UserPreferences.LifeTimeWeaponTrials++;
                }
            }
            else
            {
                currentMission.CheckStarsForMission();
            }
        }

        if (currentMission.missionCompleteFirebaseEvent != FirebaseManager.FirebaseEvent.Empty)
        {
            FirebaseManager.SendFirebaseEvent(currentMission.missionCompleteFirebaseEvent);
        }

        // Weapon-trial missions suppress a SPECIAL_OFFER engagement in ProcessEngageResponse.
        bool dontShowDeltaSpecialOffer = (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial);
        float moneyGained = 0;

        if (mainTask != null)
        {
            moneyGained += currentMission.GetMainReward(); ;
            ForceReward = false;
            mainTask.OnExit();
        }

        // Story mode missions? we will add the Kill reward.
        // Shooting Range mode missions? we will add the Kill reward.
        // Survival mode missions? we will not add Kill reward.
        // Weapon Trial mode missions? we will not add Kill reward.
        if (!currentMission.IsSurvivalOrWeaponTrial)
        {
            moneyGained += currentMission.GetKillReward();
        }

        UserPreferences.SoftCurrency += moneyGained;

        FPSCounter.FPSPerformance performance = FPSCounter.GetLastLifetimePerformanceData();

        Evt<ChallengeMission, float, float, float, float>.Dispatch("GameAnalytics.MissionCompleted", currentMission, moneyGained, performance.fps, performance.frameTime.min, performance.frameTime.max);
        Evt<string>.Dispatch("GameAnalytics.PlayerStats", "missionSuccess");

        // The scene name is captured so that a response arriving after a scene change is ignored.
        currentSceneName = SceneManager.GetActiveScene().name;

        // Clears any leftover response before listening for the summary popups of this mission.
        ResetEngageSynchro();
        Evt.Register("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", OnSummaryPopupsDisplayed);

        DeltaDNA.Engagement engagement = new DeltaDNA.Engagement("missionCompletedDP");
        UnityHelpers.MonoSingleton<GameAnalytics>.instance.SetMissionParams(engagement);

        // If the response arrives after the popups were shown, it is processed here; otherwise it
        // is stored for OnSummaryPopupsDisplayed. On error, only the interstitial is attempted.
        UnityHelpers.MonoSingleton<GameAnalytics>.instance.RequestEngagement(engagement, (DeltaEngageParams engageParams, DeltaDNA.Engagement response) =>
        {
            if (!UnityHelpers.SceneHelpers.IsCurrentScene(currentSceneName))
            {
                return;
            }
            _engageParameters = engageParams;
            if (_summaryPopupsDisplayed)
            {
                ProcessEngageResponse(dontShowDeltaSpecialOffer);
            }
        },
        (e) =>
        {
            TryToShowInterstitialAd();
        });

        // Stops both end-of-mission checks so that they cannot fire again after the payout.
        Evt.Unregister("ChallengeTaskFinished", CheckMainTask);
        if (mainTaskCheckCoroutine != null)
        {
            StopCoroutine(mainTaskCheckCoroutine);
            mainTaskCheckCoroutine = null;
        }
    }

    private void OnSummaryPopupsDisplayed()
    {
        bool dontShowDeltaSpecialOffer = (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial);
        // Starts as owned and becomes false if any survivalWeapons entry is not bought; the promo
        // then shows only for weapon trials.
        bool trialWeaponAlreadyOwned = true;
        if (dontShowDeltaSpecialOffer)
        {
            for (int i = 0; i < survivalWeapons.Count; i++)
            {
                if (!PersistentDataAccessors.ItemIsBought(this.survivalWeapons[i]))
                {
                    trialWeaponAlreadyOwned = false;
                }
            }
        }
        Evt.Unregister("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", OnSummaryPopupsDisplayed);
        _summaryPopupsDisplayed = true;

        // If the engagement response is still pending, the flag stays true, so the response
        // callback processes it on arrival.
        if (_engageParameters != null)
        {
            ProcessEngageResponse(dontShowDeltaSpecialOffer);
        }

        if (dontShowDeltaSpecialOffer && !trialWeaponAlreadyOwned) 
        {
            PopupLoader.PopupDelegate<SpecialOfferPopup> showSpecialOffer = (SpecialOfferPopup specialOffers) =>
            {
                specialOffers.Show(EquipmentManager.TrialWeapon, UserPreferences.WeaponTrialPromoPercentage, Localization.Get("promotionSpecialPromo"), UserPreferences.WeaponTrialPromoDuration, EquipmentManager.TrialWeaponSkin);
            };
            PopupLoader.Instance.GetPopup<SpecialOfferPopup>(showSpecialOffer);
        }
    }

    /// <summary>
    /// Hands the stored response to GameAnalytics, with the interstitial as the follow-up. A
    /// suppressed SPECIAL_OFFER shows no interstitial from this path. Both paths end by resetting
    /// the sync state.
    /// </summary>
    private void ProcessEngageResponse(bool dontShowSpecialOffers = false)
    {
        if (_engageParameters != null) {
            if (_engageParameters.engageAction == "SPECIAL_OFFER") {
                if (!dontShowSpecialOffers) {
                    UnityHelpers.MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_engageParameters, TryToShowInterstitialAd);
                }
            } else {
                UnityHelpers.MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_engageParameters, TryToShowInterstitialAd);
            }
        }
        ResetEngageSynchro();
    }

    private void TryToShowInterstitialAd()
    {
        // The delegate sets up the interstitial once the loader supplies the AdvertPopup.
        PopupLoader.PopupDelegate<AdvertPopup> showInterstitial = (AdvertPopup advert) =>
        {
            advert.Show(Adverts.Type.interstitial, "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", null, null, null, true);
        };
        PopupLoader.Instance.GetPopup<AdvertPopup>(showInterstitial);
    }

    /// <summary>
    /// Unlike the other end paths, this one does not set the mainTaskCheck latch, and it calls
    /// PlayerManager only when one exists.
    /// </summary>
    public void ChallengeTaskFinished()
    {
        if (currentTask)
        {
            currentTask.OnExit();
        }
        if (PlayerManager.exists)
        {
            PlayerManager.instance.PlayerFinishedChallenge(1.5f);
        }
    }

    public void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
    {
        // The scene name is compared case-insensitively, so any casing of the main menu name
        // resets the challenge.
        if (scene.name.ToLower() == "MainMenu".ToLower())
        {
            ResetChallenge();
        }
        else
        {
            // Every other scene starts with boost price 2 and no cooldown left.
            PowerupButton.boostUsePrice = 2;
            PowerupButton.boostCooldownLeft = 0;
            TutorialManager.instance.ResetLevel();
        }

        // Queued enemy commands and the bullet-animation flag are cleared on every scene load.
        EnemyCommandQueueUp.ResetQueue();
        UberEpicBullet.isAnimating = false;
    }

    /// <summary>
    /// Each task gets OnExit before being nulled, so a reset while a mission runs still closes it.
    /// The task events and the polling chain are stopped, leaving nothing to end the mission later.
    /// </summary>
    public void ResetChallenge()
    {
        balanceEnemy = null;
        balanceThrower = null;
        balanceGlobal = null;
        forceGrenadeOrBazooka = false;
        forceGrenade = false;
        forceBazooka = false;
        Enemy.ResetBossHp();
    
        if (currentTask != null)
        {
            currentTask.OnExit();
            currentTask = null;
        }

        if (mainTask != null)
        {
            mainTask.OnExit();
            mainTask = null;
        }
        // CheckMainTask needs a main task, so it stops listening with it.
        Evt.Unregister("ChallengeTaskFinished", CheckMainTask);
        Evt.Unregister("endBulletAnimation", CheckMainTask);

        if (bonusTask != null)
        {
            bonusTask.OnExit();
            bonusTask = null;
        }

        Evt.Unregister("ChallengeTaskFinished", ChallengeTaskFinished);

        if (mainTaskCheckCoroutine != null)
        {
            StopCoroutine(mainTaskCheckCoroutine);
            mainTaskCheckCoroutine = null;
        }

        IsInChallengeMode = false;        
    }
}
