/*
 * Runs the startup sequence before the menu scene loads. Start picks a quality level from total
 * memory, then sign-in begins with a 20-second timer. A successful sign-in starts a 10-second
 * version-check timer and waits for the version result; a current version leads to profile
 * synchronization, where a conflict asks the player to push the local profile or pull the server
 * one. Every route that continues, including both timeouts and failures, ends in
 * InitializeAppData, which runs only once. That method requests three DeltaDNA engagements, and
 * scene loading starts once three responses or errors have been counted.
 */
using System;
using System.Collections;
using Galnovia.dataSynchro;
using Galnovia.FirebaseIntegration;
using DeltaDNA.MiniJSON;
using Firebase.Auth;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Controls the game start: sets the quality level, signs in,
/// checks the app version, synchronizes the profile
/// and requests DDNA engagements before loading the menu.
/// </summary>
public class SplashScreenController : MonoBehaviour
{
    [SerializeField]
    private SceneProgressBarPreloader _sceneProgressBarPreloader;
    [SerializeField]
    private LowRamPopup _lowRamPopup;
    [SerializeField]
    private ConfirmRejectProgressMonit _confirmRejectProgressMonit;
    [SerializeField]
    private ConfirmUpdateMonit _confirmUpdateMonit;

    /// <summary>
    /// Counts engagement callbacks, successes and exceptions alike; loading starts when the count
    /// reaches 3.
    /// </summary>
    private int _engageResponseCount;

    private DeltaEngageParams _configDPParams;
    private DeltaEngageParams _testConfigDPParams;
    private DeltaEngageParams _weaponPromoDPParams;

    private Coroutine _firebaseLoginTimeoutCoroutine;
    private Coroutine _checkVersionTimeoutCoroutine;

    /// <summary>
    /// Set by the timers so that a late sign-in or version result skips to InitializeAppData
    /// instead of continuing the normal path.
    /// </summary>
    private bool _firebaseLoginTimedOut;
    private bool _checkingVersionTimedOut;
    /// <summary>
    /// Guards InitializeAppData so that when a timer and a late callback both reach it, only the
    /// first call runs.
    /// </summary>
    private bool _appDataInitialized;

    private const float FIREBASE_LOGIN_TIMEOUT = 20f;
    private const float VERSION_CHECK_TIMEOUT = 10f;

    private const float PROFILE_SYNCHRO_TIMEOUT = 20f;
    private const float PROFILE_PULL_TIMEOUT = 15f;
    private const float PROFILE_PUSH_TIMEOUT = 15f;

    private const string GUN_APP_URL = "market://details?id=mobi.galnovia.gun3&hl=en";

    public void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        _sceneProgressBarPreloader.Initialize();
        _sceneProgressBarPreloader.loadOnStart = false;
        // These two listeners only dispatch analytics events; RemoveListeners drops them when
        // loading completes or the object is destroyed.
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
    }

    /// <summary>
    /// Detects the device memory size and 
    /// sets the quality level afterwards.
    /// </summary>
    void Start()
    {
        // SystemInfo reports both sizes in megabytes; for example, 512 + 256 = 768 is not below
        // 768, so it falls into the 1024 branch and picks NORMAL.
        int size = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;

        // A non-positive sum is replaced with 5120, which skips both low-memory branches and
        // restores the saved quality.
        if (size <= 0)
            size = 5120;

        // Both low-memory branches apply only when no quality has ever been set; otherwise the
        // saved level is restored.
        if (size < 768 && QualityController.QualityWasNeverSet())
        {
            if (_lowRamPopup != null)
            {
                _lowRamPopup.Show(size);
                EvtBase<EvtDelegate>.Register("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);
                // Returning here postpones sign-in: after the player closes the popup,
                // onLowRamPopupClosed sets LOW quality and calls SignInToSocialAndFirebase.
                return;
            }

            // With no popup assigned, LOW is applied at once and startup continues.
            QualityController.SetQuality(QualityController.QualityLevel.LOW);
            Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "512_RAM_change");
        }
        else if (size <= 1024 && QualityController.QualityWasNeverSet())
        {
            QualityController.SetQuality(QualityController.QualityLevel.NORMAL);
            Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "1024_RAM_change");
        }
        else
            QualityController.RestoreSavedQuality();

        SignInToSocialAndFirebase();
    }

    /// <summary>
    /// Signs the player in via social service.
    /// </summary>
    private void SignInToSocialAndFirebase()
    {
        // Stopping any earlier timer first keeps only one login timeout coroutine alive.
        KillFirebaseLoginTimeout();
        _firebaseLoginTimeoutCoroutine = StartCoroutine(SetFirebaseLoginTimeout());

        SocialManager.SignIn(null, OnSocialFirebaseSignIn, false);
    }

    private IEnumerator SetFirebaseLoginTimeout()
    {
        yield return new WaitForSeconds(FIREBASE_LOGIN_TIMEOUT);

        KillFirebaseLoginTimeout();

        DDebug.LogError("Splash scene Firebase login timeout");

        // Marks the timeout, so a sign-in callback that arrives later takes the InitializeAppData
        // branch, which then returns at once.
        _firebaseLoginTimedOut = true;

        InitializeAppData();
    }

    private void KillFirebaseLoginTimeout()
    {
        if (_firebaseLoginTimeoutCoroutine != null)
            StopCoroutine(_firebaseLoginTimeoutCoroutine);

        _firebaseLoginTimeoutCoroutine = null;
    }

    private void OnSocialFirebaseSignIn(bool success)
    {
        KillFirebaseLoginTimeout();

        DDebug.LogError("----------- logged in to Firebase " + success + " ");

        // A failed sign-in skips the version check and profile sync and goes straight to app data
        // initialization.
        if (success && !_firebaseLoginTimedOut)
        {
            KillVersionCheckTimeout();
            // The timer races CheckForApplicationUpdate: if the version is known first, the timer
            // is killed; otherwise the timer sets _checkingVersionTimedOut and initializes app
            // data.
            _checkVersionTimeoutCoroutine = StartCoroutine(SetVersionCheckTimeout());

            StartCoroutine(CheckForApplicationUpdate());
        }
        else
        {
            InitializeAppData();
        }
    }

    private IEnumerator SetVersionCheckTimeout()
    {
        yield return new WaitForSeconds(VERSION_CHECK_TIMEOUT);

        KillVersionCheckTimeout();

        DDebug.LogError("Splash scene checking app version timeout");

        _checkingVersionTimedOut = true;

        InitializeAppData();
    }

    private void KillVersionCheckTimeout()
    {
        if (_checkVersionTimeoutCoroutine != null)
            StopCoroutine(_checkVersionTimeoutCoroutine);

        _checkVersionTimeoutCoroutine = null;
    }

    private IEnumerator CheckForApplicationUpdate()
    {
        // Polls every frame until the version result arrives; this wait has no limit of its own,
        // and the separate timer supplies the cutoff.
        yield return new WaitUntil(() =>
        {
            return FirebaseManager.Instance.VersionChecked;
        });

        KillVersionCheckTimeout();

        // After a timeout InitializeAppData has already run once from the timer, so the call in
        // this branch returns without doing anything.
        if (!_checkingVersionTimedOut)
        {
            if (FirebaseManager.Instance.IsLatestVersion)
            {
                SynchronizeUserProfileWithServer();
            }
            else
            {
                // An outdated version shows a popup whose confirm button opens the store page;
                // nothing in this branch continues the startup sequence.
                _confirmUpdateMonit.onConfirmClick = OpenAppGunUrl;
                _confirmUpdateMonit.Show(string.Empty, Localization.Get("gameUpdatePopupText"), Localization.Get("gameUpdatePopupButton"), false);
            }
        }
        else
        {
            InitializeAppData();
        }
    }

    private void SynchronizeUserProfileWithServer()
    {
        DDebug.LogError("----------- synchro begin");

        // The 20-second limit is passed to the synchronizer, and its result arrives in
        // OnSynchronizeDataResult.
        MonoSingleton<PersistentDataSynchro>.instance.SynchronizeData(OnSynchronizeDataResult, PROFILE_SYNCHRO_TIMEOUT);
    }

    private void OpenAppGunUrl(GameObject go)
    {
        Application.OpenURL(GUN_APP_URL);
    }

    private void OnSynchronizeDataResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("--------------- SplashSceneSynchroDataResult: " + result);

        // Only the two conflict results ask the player; any other result, success or failure,
        // continues to InitializeAppData.
        if (result == PersistentDataSynchro.SynchroResult.conflictExternalAndLocalDataChanged
            || result == PersistentDataSynchro.SynchroResult.conflictCantTellWhenLocalWasChanged)
        {
            // Cancel keeps local progress by pushing it to the server, and confirm replaces it by
            // pulling the server copy; both handlers end in InitializeAppData whatever the result.
            _confirmRejectProgressMonit.onCancelClick = OnPushLocalProfileToServerButtonClick;
            _confirmRejectProgressMonit.onConfirmClick = OnPullProfileFromServerButtonClick;

            string serverDeviceName = FirebaseSynchroBridge.Instance.GetDeviceName();
            long timestamp = MonoSingleton<PersistentDataSynchro>.instance.GetLastExternalDataTimestamp();
            DateTime dateTime = GetTimeStamp.UnixTimeStampToDateTime(timestamp);

            var curSet = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
            // Local progress for the first four mission sets is shown as whole percentages; for
            // example, a world progress of 0.456 becomes 46.
            int[] localProgress = new int[4];
            for (int i = 0; i < localProgress.Length; i++)
                localProgress[i] = Mathf.RoundToInt(curSet[i].GetWorldProgress() * 100);
            
            int[] serverProgress = FirebaseSynchroBridge.Instance.GetWorldProgress();


            _confirmRejectProgressMonit.SetAdditional(serverDeviceName, dateTime.ToString(), localProgress, serverProgress);
            _confirmRejectProgressMonit.Show(Localization.Get("conflictmaintitle"), Localization.Get("conflictDescription"), false);
        }
        else
        {
            InitializeAppData();
        }
    }

    private void OnPullProfileFromServerButtonClick(GameObject obj)
    {
        // The pull is given the same last external timestamp that was read for the conflict popup.
        MonoSingleton<PersistentDataSynchro>.instance.PullAppDataFromExternalDataStore(OnProfilePullResult, PROFILE_PULL_TIMEOUT, MonoSingleton<PersistentDataSynchro>.instance.GetLastExternalDataTimestamp());
    }

    private void OnProfilePullResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("--------------- OnProfilePullResult: " + result);

        InitializeAppData();
    }

    private void OnPushLocalProfileToServerButtonClick(GameObject obj)
    {
        MonoSingleton<PersistentDataSynchro>.instance.PushAppDataToExternalDataStore(OnProfilePushResult, PROFILE_PUSH_TIMEOUT);
    }

    private void OnProfilePushResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("--------------- OnProfilePushResult: " + result);

        InitializeAppData();
    }

    private void InitializeAppData()
    {
        if (_appDataInitialized)
            return;
        _appDataInitialized = true;

        // Optional managers are skipped when their instances are absent; the remaining steps
        // enable saving of prefs and trackable data only at this point in startup.
        if (PrefsUpdater.Instance != null)
            PrefsUpdater.Instance.RunUpdate();

        if (DailyTaskManager.Instance != null)
            DailyTaskManager.Instance.Initialize();

        WeaponTrialMissionTimer.ResetTimerFirstTime();
        DailyChallengeController.CanSavePrefs = true;
        SocialManager.RestorreAchievements();
        SocialManager.CanSaveTrackableData = true;

        ProcessDDNAEngagements();
    }

    private void ProcessDDNAEngagements()
    {
        // first we make decision point call, wait for enganement responses
        // then we init engagements received and start game loading next

        if (GameAnalytics.IsAvailable() && MonoSingleton<GameAnalytics>.instance)
        {
            // The counter and two stored responses are cleared before the three requests go out,
            // and the callbacks may arrive in any order.
            _engageResponseCount = 0;
            _configDPParams = _testConfigDPParams = null;

            MonoSingleton<GameAnalytics>.instance.RequestEngagement(
                new DeltaDNA.Engagement("configDP"), OnConfigEngagementComplete, DDNAEngageException);

            MonoSingleton<GameAnalytics>.instance.RequestEngagement(
                new DeltaDNA.Engagement("testConfigDP"), OnTestConfigEngagementComplete, DDNAEngageException);

            MonoSingleton<GameAnalytics>.instance.RequestEngagement(
                new DeltaDNA.Engagement("weaponPromoDP"), OnWeaponPromoEngagementComplete, DDNAEngageException);
        }
        else
        {
            DDebug.LogError("DDNA cannot reach config decision points as its not initialized yet");

            // set high number of responses in order to skip waiting for
            // responses that never come due to Init not being called
            _engageResponseCount = Int32.MaxValue - 1;
            // With the counter preset to Int32.MaxValue - 1, this single call adds 1 to reach
            // Int32.MaxValue without overflow. It passes the 3-response check and starts loading
            // with no stored responses.
            TryProcessEngageResponses();
        }
    }

    private void DDNAEngageException(Exception e)
    {
        // A failed request still counts as a response, so one error cannot stall loading; its
        // parameters stay null and are skipped.
        TryProcessEngageResponses();
    }

    private void OnWeaponPromoEngagementComplete(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement)
    {
        _weaponPromoDPParams = engageParams;
        TryProcessEngageResponses();
    }

    private void OnTestConfigEngagementComplete(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement)
    {
        _testConfigDPParams = engageParams;
        TryProcessEngageResponses();
    }

    private void OnConfigEngagementComplete(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement)
    {
        _configDPParams = engageParams;
        TryProcessEngageResponses();
    }

    private void TryProcessEngageResponses()
    {
        _engageResponseCount += 1;

        // Each stored response that arrived is processed before the menu scene starts loading;
        // null ones left by errors are skipped.
        if (_engageResponseCount >= 3)
        {
            if (_configDPParams != null)
                MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_configDPParams);

            if (_testConfigDPParams != null)
                MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_testConfigDPParams);

            if (_weaponPromoDPParams != null)
                MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_weaponPromoDPParams);

            _sceneProgressBarPreloader.Initialize();
            _sceneProgressBarPreloader.StartLoading();
        }
    }

    private void onLowRamPopupClosed()
    {
        // Unregistering first makes this handler run once per popup.
        EvtBase<EvtDelegate>.Unregister("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);
        Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "512_RAM_change");
        QualityController.SetQuality(QualityController.QualityLevel.LOW);
        SignInToSocialAndFirebase();
    }

    private void onSceneLoadingComplete()
    {
        RemoveListeners();
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "MainMenuActivated");
    }
	void onSceneLoadingStart()
	{
		Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "startLevelLoadingSecondHalf");
	}

    private void RemoveListeners()
    {
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
        EvtBase<EvtDelegate>.Unregister("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);
    }

    public void OnDestroy()
    {
        // Dispatches the leaving event and unregisters the listeners even if loading never
        // completed.
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "leavingSplashScene");
        RemoveListeners();
    }
}
