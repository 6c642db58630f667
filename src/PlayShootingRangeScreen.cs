/*
 * Drives the shooting-range challenge screen: it loads the daily and weekly missions from the
 * Firebase database, decides which single panel to show, and starts the chosen mission while
 * spending one try. Refresh is the hub. When both missions are known, it updates labels, timers,
 * tries and the leaderboard. Otherwise it shows a gating panel and starts loading the missions.
 * Many coroutines wait on an outside flag (sync, sign-in, version check, friend list) and then
 * call Refresh again, so the screen settles through repeated re-evaluation. SelectedMode and
 * SelectedMission are static, so the selection outlives this component and can be read elsewhere
 * once a mission is running.
 */
using UnityEngine;

using System.Linq;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using AssetBundles;
using System.Collections;

public class PlayShootingRangeScreen : MonoBehaviour
{
    /// <summary>
    /// The list is looked up in the persistent asset singleton on every access. Mission ids read
    /// back from the database are matched against it by id.
    /// </summary>
    public List<ShootingRangeMissionScene> availableMissions
    {
        get
        {
            return UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.ShootingRangeMissions;
        }
    }

    /// <summary>
    /// While either mission is null, Refresh treats the missions as not loaded and starts
    /// GetMissionsFromDBb instead of the full update. Both are cleared on every enable and again at
    /// the server's midnight.
    /// </summary>
    private ShootingRangeMissionScene dailyMission;

    private ShootingRangeMissionScene weeklyMission;

    public AnimationClip animationClip;

    public ShootingRangeLeaderboardView dailyLeaderboard;
    public ShootingRangeLeaderboardView weeklyLeaderboard;

    public UIButtonDelegate playButton;
    public UIButtonDelegate addFriendButton;
    public UIButtonDelegate connectToFacebookButton;
    public UIButtonDelegate selectDailyButton;
    public UIButtonDelegate selectWeeklyButton;
    public UIButtonDelegate buyMoreTriesButton;
    public UIButtonDelegate inviteFriendsButton;
    public UIButtonDelegate noInviteButton;
    public UILabel triesLabel;
    public UILabel moreTriesPriceLabel;
    public UISprite dailyShootingRangeIcon;
    public UISprite weeklyShootingRangeIcon;
    public UILabel dailyTimer;
    public UILabel weeklyTimer;
    public UILabel dailyLevelName;
    public UILabel weeklyLevelName;
    public UILabel playButtonName;

    public GameObject dailyActiveButton;
    public GameObject dailyInactiveButton;
    public GameObject weeklyActiveButton;
    public GameObject weeklyInactiveButton;

    public AlphaIntro playButtonEnabler;
    public AlphaIntro addFriendButtonEnabler;

    public AlphaIntro mainPanelEnabler;
    public AlphaIntro dailyLevelPanelEnabler;
    public AlphaIntro weeklyLevelPanelEnabler;
    public AlphaIntro dailyLeaderboardPanelEnabler;
    public AlphaIntro weeklyLeaderboardPanelEnabler;
    public AlphaIntro leaderboardToggleEnabler;
    public AlphaIntro triesAmountPanelEnabler;
    public AlphaIntro outOfTriesAmountPanelEnabler;
    public AlphaIntro notSignedInPanelEnabler;
    public AlphaIntro notConnectedPanelEnabler;
    public AlphaIntro initializingPanelEnabler;
    public AlphaIntro updateRequiredPanelEnabler;
    public AlphaIntro inviteFriendsPanelEnabler;

	public UIProgressBar downloadProgresBar;
	public UIWidget downloadProgressBarWidget;

    /// <summary>
    /// The tries panel, leaderboard, play-button label, StartMission and BuyMoreTries all treat any
    /// mode other than dailyChallenge as weekly. GetSelectedMission returns null for playtest, and
    /// OnEnable turns playtest back into daily.
    /// </summary>
    public enum Modes
    {
        dailyChallenge,
        weeklyChallenge,
        playtest
    }

    public static Modes SelectedMode { get; private set; }

    /// <summary>
    /// Set while GetMissionsFromDBb runs, so the several waiting coroutines that call Refresh
    /// cannot start a second overlapping load.
    /// </summary>
    bool isGettingMissionsFromDb = false;
    /// <summary>
    /// Kept unencrypted in persistent data. Once set, the invite-friends gate in
    /// RefreshVisibilityOfPanels no longer shows, even with a friend count of zero.
    /// </summary>
    public bool HasInvitedFriends
    {
        get
        {
            return Galnovia.PersistentData.GetBool("HasInvitedFriends", false, Galnovia.PersistentData.StartTrackMode.notEncrypted);
        }
        set
        {
            Galnovia.PersistentData.SetBool("HasInvitedFriends", true, false);
        }
    }

    public static ShootingRangeMissionScene SelectedMission { get; private set; }
    public static bool Playtest { get; private set; }

	bool isDownloadingBundledMission = false;

    /// <summary>
    /// Starts a test run outside the daily and weekly flow. It sets Playtest and SelectedMission
    /// but leaves SelectedMode, the try counters and the server dates untouched, unlike
    /// StartMission.
    /// </summary>
    public static void StartPlaytest(ShootingRangeMissionScene testMission)
    {
        Playtest = true;

        SelectedMission = testMission;

        ChallengeMissionSlot.PlayMission(testMission.mission, testMission.set, false, true);
    }

    /// <summary>
    /// Button handlers are bound once per instance. The Firebase-linking event registered here is
    /// removed in OnDestroy, so a destroyed screen is not called back.
    /// </summary>
    void Awake()
    {
        selectDailyButton.onClickHandler = OnSelectDailyButtonClicked;
        selectWeeklyButton.onClickHandler = OnSelectWeeklyButtonClicked;
        addFriendButton.onClickHandler = OnInviteFriendButtonClicked;
        connectToFacebookButton.onClickHandler = OnConnectToFacebookButtonClicked;
        buyMoreTriesButton.onClickHandler = OnBuyMoreTriesButtonButtonClicked;
        playButton.onClickHandler = OnPlayButtonClicked;
        inviteFriendsButton.onClickHandler = OnFirstInviteFriendsButtonClicked;
        noInviteButton.onClickHandler = OnNoInviteButtonClicked;

        Evt<bool>.Register("FacebookManager_firebaseLinking", OnFacebookLinkingToFirebaseFinished);
    }

    public void OnDestroy()
    {
        Evt<bool>.Unregister("FacebookManager_firebaseLinking", OnFacebookLinkingToFirebaseFinished);
    }

    /// <summary>
    /// Clearing both missions makes every enable re-read them from the database. The friend list is
    /// requested before Refresh because RefreshVisibilityOfPanels keeps the initializing panel up
    /// until FriendsUpdated is true.
    /// </summary>
    void OnEnable()
    {
        dailyMission = weeklyMission = null;
        isGettingMissionsFromDb = false;

		if(SelectedMode == Modes.playtest)
			SelectedMode = Modes.dailyChallenge;

        FacebookManager.Instance.GetFriends();
        Refresh();
    }

    /// <summary>
    /// On resume the screen is re-evaluated, since sync, sign-in state, the server day or the tries
    /// may have changed while paused.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
            Refresh();
    }

    void Refresh()
    {
        if (dailyMission != null && weeklyMission != null)
        {
            SetPlayButtonName();
            StartCoroutine(RefreshTimers());
            StartCoroutine(RefreshAtTheEndOfTheDay());
            // SelectedMission has to be set here, before RefreshVisibilityOfPanels and
            // RefreshLeaderboard, because both read its sprite name or score formatting.
            SelectedMission = GetSelectedMission();
            dailyLevelName.text = dailyMission.mission.LocalizedName;
            weeklyLevelName.text = weeklyMission.mission.LocalizedName;
            RefreshTriesPanel();
            RefreshVisibilityOfPanels();
            RefreshLeaderboard();
        }
        else
        {
            // Without both missions, the visibility pass normally lands on a gating panel.
            // GetMissionsFromDBb calls Refresh again once both missions have arrived.
            RefreshVisibilityOfPanels();
            StartCoroutine(GetMissionsFromDBb());
        }
    }

    /// <summary>
    /// Shows and resets only the selected mode's leaderboard with the selected mission's score
    /// formatting, so SelectedMission must already match SelectedMode.
    /// </summary>
    void RefreshLeaderboard()
    {
        SetPlayButtonName();
        if (SelectedMode == Modes.dailyChallenge)
        {

            dailyLeaderboardPanelEnabler.gameObject.SetActive(true);
            dailyLeaderboard.ResetView(SelectedMission.ScoreFormatting);
            weeklyLeaderboardPanelEnabler.Hide();
        }
        else
        {
            weeklyLeaderboardPanelEnabler.gameObject.SetActive(true);
            weeklyLeaderboard.ResetView(SelectedMission.ScoreFormatting);
            dailyLeaderboardPanelEnabler.Hide();
        }
    }

    /// <summary>
    /// The label shows tries left over the maximum. For example, with 2 of 3 daily tries left it
    /// reads "2 / 3" and shows the tries panel and play button. At 0 it shows the out-of-tries
    /// panel and hides play.
    /// </summary>
    void RefreshTriesPanel()
    {
        moreTriesPriceLabel.text = UserPreferences.ShootingRangeMoreTriesPrice.ToString();

        int triesLeft = 0;

        if (SelectedMode == Modes.dailyChallenge)
        {
            triesLabel.text = UserPreferences.ShootingRangeTriesLeftDaily + " / " + UserPreferences.ShootingRangeMaxTries;
            triesLeft = UserPreferences.ShootingRangeTriesLeftDaily;
            if (UserPreferences.ShootingRangeTriesLeftDaily > 0)
            {
                triesAmountPanelEnabler.gameObject.SetActive(true);
                outOfTriesAmountPanelEnabler.Hide();
                playButtonEnabler.gameObject.SetActive(true);
            }
            else
            {
                outOfTriesAmountPanelEnabler.gameObject.SetActive(true);
                triesAmountPanelEnabler.Hide();
                playButtonEnabler.Hide();
            }
        }
        else
        {
            triesLabel.text = UserPreferences.ShootingRangeTriesLeftWeekly + " / " + UserPreferences.ShootingRangeMaxTries;
            triesLeft = UserPreferences.ShootingRangeTriesLeftWeekly;
        }

        // This block sets the visibility for either mode from triesLeft, so the weekly mode gets
        // the same panel switching as daily.
        if (triesLeft > 0)
        {
            triesAmountPanelEnabler.gameObject.SetActive(true);
            outOfTriesAmountPanelEnabler.Hide();
            playButtonEnabler.gameObject.SetActive(true);
        }
        else
        {
            outOfTriesAmountPanelEnabler.gameObject.SetActive(true);
            triesAmountPanelEnabler.Hide();
            playButtonEnabler.Hide();
        }
    }

    /// <summary>
    /// Checks run in priority order. No sync shows the not-connected panel. Missing Firebase or
    /// Facebook login with no sign-in in progress shows the not-signed-in panel. Pending missions,
    /// version check, sign-in or friend list show the initializing panel. No friends and no
    /// recorded invite show the invite panel. An outdated build shows the update panel. Otherwise
    /// the main panel shows. Each gating branch hides every other panel and, where needed, starts a
    /// coroutine that calls Refresh once its condition clears.
    /// </summary>
    void RefreshVisibilityOfPanels()
    {
        DDebug.LogError("================== REFRESHING shooting range panel. FirebaseManager.Instance.IsSignedIn = " + FirebaseManager.Instance.IsSignedIn + " FB.IsLoggedIn = " + FB.IsLoggedIn + " FacebookManager.Instance.IsSigningIn = " + FacebookManager.Instance.IsSigningIn);
        if (!DailyChallengeController.isSync)
        {
            playButtonEnabler.Hide();
            addFriendButtonEnabler.Hide();
            mainPanelEnabler.Hide();
            dailyLevelPanelEnabler.Hide();
            weeklyLevelPanelEnabler.Hide();
            dailyLeaderboardPanelEnabler.Hide();
            weeklyLeaderboardPanelEnabler.Hide();
            leaderboardToggleEnabler.Hide();
            triesAmountPanelEnabler.Hide();
            outOfTriesAmountPanelEnabler.Hide();
            notSignedInPanelEnabler.Hide();
            initializingPanelEnabler.Hide();
            updateRequiredPanelEnabler.Hide();
            inviteFriendsPanelEnabler.Hide();

            notConnectedPanelEnabler.gameObject.SetActive(true);
            StartCoroutine(WaitForInternetConnection());
        }
        else
        {
            // While a Facebook sign-in is in progress, the not-signed-in panel is skipped. Control
            // falls through to the initializing branch, which waits for the sign-in to finish.
            if (!FirebaseManager.Instance.IsSignedIn || !FB.IsLoggedIn)
            {
                if (!FacebookManager.Instance.IsSigningIn)
                {
                    ShowNotSignedInPanel();

                    // One or both waits may start, and each calls Refresh once its own login has
                    // happened. The early return keeps the main panel hidden until then.
                    if (!FB.IsLoggedIn)
                    {
                        StartCoroutine(WaitForFacebookConnection());
                    }

                    if (!FirebaseManager.Instance.IsSignedIn)
                    {
                        StartCoroutine(WaitForFirebaseConnection());
                    }

                    return;
                }
                //else in sign in
            }
            //else signed in

            if (dailyMission == null || weeklyMission == null || FirebaseManager.Instance.VersionChecked == false || FacebookManager.Instance.IsSigningIn || FacebookManager.Instance.FriendsUpdated == false)
            {
                playButtonEnabler.Hide();
                addFriendButtonEnabler.Hide();
                mainPanelEnabler.Hide();
                dailyLevelPanelEnabler.Hide();
                weeklyLevelPanelEnabler.Hide();
                dailyLeaderboardPanelEnabler.Hide();
                weeklyLeaderboardPanelEnabler.Hide();
                leaderboardToggleEnabler.Hide();
                triesAmountPanelEnabler.Hide();
                outOfTriesAmountPanelEnabler.Hide();
                notConnectedPanelEnabler.Hide();
                notSignedInPanelEnabler.Hide();
                updateRequiredPanelEnabler.Hide();
                inviteFriendsPanelEnabler.Hide();
                initializingPanelEnabler.gameObject.SetActive(true);

                // Only the flags still pending get a waiting coroutine. Missing missions are being
                // fetched by the GetMissionsFromDBb started alongside this call in Refresh.
                if (FirebaseManager.Instance.VersionChecked == false)
                {
                    StartCoroutine(WaitForVersionToBeChecked());
                }
                if (FacebookManager.Instance.IsSigningIn)
                {
                    StartCoroutine(WaitForSigningDone());
                }
                if (FacebookManager.Instance.FriendsUpdated == false)
                {
                    StartCoroutine(WaitForFriendsUpdate());
                }
            }
            else if(!HasInvitedFriends && FacebookManager.Instance.FriendsCount == 0)
            {
                // This gate clears only through OnFirstInviteFriendsButtonClicked with a
                // non-cancelled invite or through OnNoInviteButtonClicked, since both record
                // HasInvitedFriends and refresh.
                playButtonEnabler.Hide();
                addFriendButtonEnabler.Hide();
                mainPanelEnabler.Hide();
                dailyLevelPanelEnabler.Hide();
                weeklyLevelPanelEnabler.Hide();
                dailyLeaderboardPanelEnabler.Hide();
                weeklyLeaderboardPanelEnabler.Hide();
                leaderboardToggleEnabler.Hide();
                triesAmountPanelEnabler.Hide();
                outOfTriesAmountPanelEnabler.Hide();
                notConnectedPanelEnabler.Hide();
                notSignedInPanelEnabler.Hide();
                updateRequiredPanelEnabler.Hide();
                initializingPanelEnabler.Hide();

                inviteFriendsPanelEnabler.gameObject.SetActive(true);
            }
            else if(!FirebaseManager.Instance.IsLatestVersion)
            {
                playButtonEnabler.Hide();
                addFriendButtonEnabler.Hide();
                mainPanelEnabler.Hide();
                dailyLevelPanelEnabler.Hide();
                weeklyLevelPanelEnabler.Hide();
                dailyLeaderboardPanelEnabler.Hide();
                weeklyLeaderboardPanelEnabler.Hide();
                leaderboardToggleEnabler.Hide();
                triesAmountPanelEnabler.Hide();
                outOfTriesAmountPanelEnabler.Hide();
                notSignedInPanelEnabler.Hide();
                initializingPanelEnabler.Hide();
                notConnectedPanelEnabler.Hide();
                inviteFriendsPanelEnabler.Hide();

                // The update panel stays up until FirebaseManager reports the latest version; then
                // the waiting coroutine refreshes the screen.
                updateRequiredPanelEnabler.gameObject.SetActive(true);
                StartCoroutine(WaitForLastestVersionToBeInstalled());
            }
            else
            {
                notSignedInPanelEnabler.Hide();
                notConnectedPanelEnabler.Hide();
                initializingPanelEnabler.Hide();
                updateRequiredPanelEnabler.Hide();
                inviteFriendsPanelEnabler.Hide();

                addFriendButtonEnabler.gameObject.SetActive(true);
                mainPanelEnabler.gameObject.SetActive(true);
                leaderboardToggleEnabler.gameObject.SetActive(true);

                // The main panel shows the selected mode's level panel and icon, using the same
                // four button objects as the select handlers, so both paths leave the toggle in
                // the same state.
                if (SelectedMode == Modes.dailyChallenge)
                {
                    dailyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;

                    dailyLevelPanelEnabler.gameObject.SetActive(true);
                    weeklyLevelPanelEnabler.Hide();

                    dailyInactiveButton.SetActive(true);
                    dailyActiveButton.SetActive(false);
                    weeklyActiveButton.SetActive(true);
                    weeklyInactiveButton.SetActive(false);
                }
                else if (SelectedMode == Modes.weeklyChallenge)
                {
                    weeklyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;

                    dailyLevelPanelEnabler.Hide();
                    weeklyLevelPanelEnabler.gameObject.SetActive(true);

                    dailyInactiveButton.SetActive(false);
                    dailyActiveButton.SetActive(true);
                    weeklyActiveButton.SetActive(false);
                    weeklyInactiveButton.SetActive(true);
                }
            }
        }
    }

    void OnPlayButtonClicked()
    {
		// A progress value above -1 blocks play and shows a popup with the progress as a whole
		// percent. For example, 0.426 is shown as 43%.
		if(AssetBundleManager.CheckProgress() > -1)
		{
			PopupLoader.PopupDelegate<ConfirmMonit> openPopupDelegate;
			openPopupDelegate = (ConfirmMonit confirmMonit) => 
				{
					string percentage = Mathf.RoundToInt(AssetBundleManager.CheckProgress()*100) + "%";
					confirmMonit.Show(Localization.Get("downloadInProgressHeader"), string.Format(Localization.Get("downloadInProgressDsc"), percentage), Localization.Get("okbutton"));
					confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
				};
			PopupLoader.Instance.GetPopup<ConfirmMonit>(openPopupDelegate);
			return;
		}

        // Play needs a try left in the selected mode. With none left, or in playtest mode, the
        // click does nothing. RefreshTriesPanel hides the play button when tries reach zero
        // anyway.
        if ((SelectedMode == Modes.dailyChallenge && UserPreferences.ShootingRangeTriesLeftDaily > 0)
            || (SelectedMode == Modes.weeklyChallenge && UserPreferences.ShootingRangeTriesLeftWeekly > 0))
        {
            ShootingRangeMissionScene shootingRange = SelectedMode == Modes.dailyChallenge ? dailyMission : weeklyMission;

            // Missions from a bundled set need their scene bundle cached. An uncached scene is
            // preloaded, and the mission starts from the completion callback. Cached or unbundled
            // missions start at once.
            if(shootingRange.mission.missionSet.IsBundled)
            {
                if(!AssetBundleManager.IsBundleCached(shootingRange.sceneName.ToLower()))
                {
					Modes modeAtClick = SelectedMode;
					BundleDownloadManager.Instance.PreloadScene(shootingRange.mission, ()
						=>
						{
							// The mode captured at click time is used, so a mode switch during
							// the download does not change which mode the mission starts under.
							ConfirmStartMissionAfterDownload(shootingRange, modeAtClick);
						},null);

					// The flag is raised after the preload request, so the download progress UI
					// shows while the bundle loads.
					DownloadProgressBar.ShowDownloader = true;
                }
                else
                {
                    StartMission(shootingRange, SelectedMode);
                }
            }
            else
            {
                StartMission(shootingRange, SelectedMode);
            }
        }
    }

    void ConfirmStartMissionAfterDownload(ShootingRangeMissionScene shootingRange, Modes selectedMode)
    {
		// The run's score is posted under the selected mode and mission, so they go back to the
		// ones clicked if the player switched during the download.
		SelectedMode = selectedMode;
		SelectedMission = shootingRange;
		StartMission(shootingRange, selectedMode);
    }

    void SetPlayButtonName()
    {
        // Assumes both missions are loaded; it is reached from Refresh only when they are set, and
        // from RefreshLeaderboard. The label matches what OnPlayButtonClicked will do: "download"
        // for an uncached bundled scene, play otherwise.
        ShootingRangeMissionScene shootingRange = SelectedMode == Modes.dailyChallenge ? dailyMission : weeklyMission;

        if (shootingRange.mission.missionSet.IsBundled)
        {
            if (AssetBundleManager.IsBundleCached(shootingRange.mission.SceneName.ToLower()))
            {
                playButtonName.text = Localization.Get("mainPlay");
            }
            else
            {
                playButtonName.text = Localization.Get("download");
            }
        }
        else
        {
            playButtonName.text = Localization.Get("mainPlay");
        }
    }

    /// <summary>
    /// Spends one try for the mode and stamps the mission and preferences with the server day or
    /// week before loading it. Playtest is cleared so code reading it sees a challenge run rather
    /// than one started by StartPlaytest.
    /// </summary>
    void StartMission(ShootingRangeMissionScene shootingRange, Modes selectedMode)
    {
        if (selectedMode == Modes.dailyChallenge)
        {
            shootingRange.missionStartedDate = FirebaseManager.Instance.Db.GetServerDay();
            UserPreferences.ShootingRangeTriesLeftDaily--;
            UserPreferences.ShootingRangeLastDayPlayed = FirebaseManager.Instance.Db.GetServerTime().ToString("yyy-MM-dd");
        }
        else
        {
            shootingRange.missionStartedDate = FirebaseManager.Instance.Db.GetServerWeek();
            UserPreferences.ShootingRangeTriesLeftWeekly--;
            UserPreferences.ShootingRangeLastWeekPlayed = FirebaseManager.Instance.Db.GetServerWeek();
        }

        Playtest = false;
        ChallengeMissionSlot.PlayMission(shootingRange.mission, shootingRange.set, false, true);
    }

    void OnFirstInviteFriendsButtonClicked()
    {
        // Only a non-cancelled invite shows the bonus popup, records HasInvitedFriends and
        // refreshes, which lifts the invite gate. A cancelled invite leaves the gate in place.
        FacebookManager.Instance.InviteFriend((IAppInviteResult result) =>
        {
            if (!result.Cancelled)
            {
                PopupLoader.PopupDelegate<CurrencyBonusPopup> openPopupDelegate = (CurrencyBonusPopup currencyBonusPopup) =>
                {
                    currencyBonusPopup.Show(1, false, Localization.Get("friendInviteHeader"), Localization.Get("friendInviteDesc"));
                };
                PopupLoader.Instance.GetPopup<CurrencyBonusPopup>(openPopupDelegate, null);
                HasInvitedFriends = true;
                Refresh();
            }
        });
    }

    void OnInviteFriendButtonClicked()
    {
        // The analytics event is dispatched for every invite result, cancelled or not.
        FacebookManager.Instance.InviteFriend((IAppInviteResult result) =>
        {
            Evt<string>.Dispatch("GameAnalytics.InvitesSent", "FACEBOOK");
        });
    }

    void OnNoInviteButtonClicked()
    {
        // Declining the invite also sets the flag, so the gate is passed without inviting anyone.
        HasInvitedFriends = true;
        Refresh();
    }

    void OnConnectToFacebookButtonClicked()
    {
        // The Facebook sign-in is attempted only after the platform social sign-in succeeds. On
        // failure the popup names Google Play Games on Android and Game Center on every other
        // platform.
        SocialManager.SignIn(null, (bool signed) =>
        {
            if (signed)
            {
                FacebookManager.Instance.SignIn();
            }
            else
            {
                PopupLoader.PopupDelegate<ConfirmMonit> openPopupDelegate = (ConfirmMonit confirmMonit) =>
                {
                    confirmMonit.Show(string.Format(Localization.Get("youNeedToSignInToSocialHeader"), Application.platform == RuntimePlatform.Android ? "Google Play Games" : "Game Center"), string.Format(Localization.Get("youNeedToSignInToSocialDesc"), Application.platform == RuntimePlatform.Android ? "Google Play Games" : "Game Center"), true);
                };
                PopupLoader.Instance.GetPopup<ConfirmMonit>(openPopupDelegate, null);
            }
        });
    }

    void OnBuyMoreTriesButtonButtonClicked()
    {
        // Buying is allowed only when the selected mode has no tries left. If hard currency is
        // short, the purchase popup's callback calls BuyMoreTries again, so the deduction happens
        // there.
        if ((SelectedMode == Modes.dailyChallenge && UserPreferences.ShootingRangeTriesLeftDaily <= 0)
            || (SelectedMode == Modes.weeklyChallenge && UserPreferences.ShootingRangeTriesLeftWeekly <= 0))
        {
            if (!BuyMoreTries())
            {
                PopupLoader.PopupDelegate<PurchasePopup> openPopupDelegate = (PurchasePopup popup) =>
                    {
                        popup.Show(UserPreferences.ShootingRangeMoreTriesPrice, false, "BUY_MORE_SHOOTING_RANGE_TRIES", () =>
                        {
                            BuyMoreTries();
                        }, null, string.Empty);
                    };
                PopupLoader.Instance.GetPopup<PurchasePopup>(openPopupDelegate, null);
            }
        }
    }

    bool BuyMoreTries()
    {
        // Deducts the price and sets the mode's tries to the maximum rather than adding to them.
        // For example, with price 10 and maximum 3, 25 hard currency becomes 15 and tries go from
        // 0 to 3. If the currency is short, it returns false and changes nothing.
        if (UserPreferences.HardCurrency >= UserPreferences.ShootingRangeMoreTriesPrice)
        {
            UserPreferences.HardCurrency -= UserPreferences.ShootingRangeMoreTriesPrice;
            if (SelectedMode == Modes.dailyChallenge)
            {
                UserPreferences.ShootingRangeTriesLeftDaily = UserPreferences.ShootingRangeMaxTries;
                Evt<bool, int, int, string>.Dispatch("GameAnalytics.ShoootingRangeTrialsBought", false, UserPreferences.ShootingRangeMoreTriesPrice, UserPreferences.ShootingRangeMaxTries, "DAILY");
            }
            else
            {
                UserPreferences.ShootingRangeTriesLeftWeekly = UserPreferences.ShootingRangeMaxTries;
                Evt<bool, int, int, string>.Dispatch("GameAnalytics.ShoootingRangeTrialsBought", false, UserPreferences.ShootingRangeMoreTriesPrice, UserPreferences.ShootingRangeMaxTries, "WEEKLY");
            }

            RefreshTriesPanel();
            return true;
        }
        else
        {
            return false;
        }
    }

    void OnSelectDailyButtonClicked()
    {
        // The switch runs only when the mode actually changes, so repeated taps do not reset the
        // leaderboard. SelectedMission is set before RefreshTriesPanel and RefreshLeaderboard read
        // it.
        if (SelectedMode != Modes.dailyChallenge)
        {
            SelectedMode = Modes.dailyChallenge;
            SelectedMission = dailyMission;
            dailyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;
            RefreshTriesPanel();
            dailyLevelPanelEnabler.gameObject.SetActive(true);
            weeklyLevelPanelEnabler.Hide();
            RefreshLeaderboard();

            dailyInactiveButton.SetActive(true);
            dailyActiveButton.SetActive(false);
            weeklyActiveButton.SetActive(true);
            weeklyInactiveButton.SetActive(false);
        }
    }

    void OnSelectWeeklyButtonClicked()
    {
        // Mirror of the daily switch: the weekly mission becomes the selection before the tries
        // panel and leaderboard are redrawn.
        if (SelectedMode != Modes.weeklyChallenge)
        {
            SelectedMode = Modes.weeklyChallenge;
            SelectedMission = weeklyMission;
            weeklyShootingRangeIcon.spriteName = SelectedMission.missionSpriteName;
            RefreshTriesPanel();
            weeklyLevelPanelEnabler.gameObject.SetActive(true);
            RefreshLeaderboard();
            dailyLevelPanelEnabler.Hide();
            dailyInactiveButton.SetActive(false);
            dailyActiveButton.SetActive(true);
            weeklyActiveButton.SetActive(false);
            weeklyInactiveButton.SetActive(true);
        }
    }

   /// <summary>
   /// Counts down to the midnight after the server time's calendar day, with that midnight built as
   /// UTC. For example, a server time of 21:15:30 gives 02:44:30.
   /// </summary>
   string TimeUntilEndOfDay()
    {
        if (DailyChallengeController.isSync)
        {
            DateTime now = FirebaseManager.Instance.Db.GetServerTime();
            DateTime endOfDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(1);

            return FormatTime(endOfDay.Subtract(now));
        }
        else
        {
            return "NO CONNECTION";
        }
    }

    /// <summary>
    /// The week runs to the end of Sunday. On Sunday it shows hh:mm:ss until midnight. On other
    /// days it shows 8 minus the day index in days, so Monday (1) gives 7 and Saturday (6) gives 2.
    /// </summary>
    string TimeUntilEndOfWeek()
    {
        if (DailyChallengeController.isSync)
        {
            DateTime now = FirebaseManager.Instance.Db.GetServerTime();

            if (now.DayOfWeek == DayOfWeek.Sunday)
            {
                DateTime endOfDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(1);

                return FormatTime(endOfDay.Subtract(now));
            }
            else
            {
                return (8 - (int) now.DayOfWeek).ToString() + " " + Localization.Get("days");
            }
        }
        else
        {
            return "NO CONNECTION";
        }
    }

    string FormatTime(TimeSpan time)
    {
        // Only the hours, minutes and seconds parts are printed, two digits each. The days part of
        // the span is not shown.
        return time.Hours.ToString("D2") + ":" +  time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
    }

    void ShowNotSignedInPanel()
    {
        playButtonEnabler.Hide();
        addFriendButtonEnabler.Hide();
        mainPanelEnabler.Hide();
        dailyLevelPanelEnabler.Hide();
        weeklyLevelPanelEnabler.Hide();
        dailyLeaderboardPanelEnabler.Hide();
        weeklyLeaderboardPanelEnabler.Hide();
        leaderboardToggleEnabler.Hide();
        triesAmountPanelEnabler.Hide();
        outOfTriesAmountPanelEnabler.Hide();
        notConnectedPanelEnabler.Hide();
        initializingPanelEnabler.Hide();
        updateRequiredPanelEnabler.Hide();
        inviteFriendsPanelEnabler.Hide();

        notSignedInPanelEnabler.gameObject.SetActive(true);
    }

    void OnFacebookLinkingToFirebaseFinished(bool success)
    {
        // A failed Facebook-to-Firebase link sends the player back to the world view.
        if (!success)
        {
            UIMap.Show("worldView", null);
        }
    }

    /// <summary>
    /// Polls every 0.25 seconds and updates only the timers active in the hierarchy. It loops until
    /// Unity stops it, for example when the GameObject is deactivated.
    /// </summary>
    IEnumerator RefreshTimers()
    {
        float refreshTime = 0.25f;
        while (true)
        {
            if (dailyTimer.gameObject.activeInHierarchy)
            {
                dailyTimer.text = TimeUntilEndOfDay();
            }

            if (weeklyTimer.gameObject.activeInHierarchy)
            {
                weeklyTimer.text = TimeUntilEndOfWeek();
            }

            yield return new WaitForSeconds(refreshTime);
        }
    }

    IEnumerator WaitForInternetConnection()
    {
        // Waits for the sync flag behind the not-connected panel, then re-runs the whole panel
        // decision.
        yield return new WaitUntil(() => DailyChallengeController.isSync);
        Refresh();
    }

    IEnumerator WaitForLastestVersionToBeInstalled()
    {
        yield return new WaitUntil(() =>
        {
            return FirebaseManager.Instance.IsLatestVersion;
        });
        Refresh();
    }

    IEnumerator WaitForVersionToBeChecked()
    {
        yield return new WaitUntil(() =>
        {
            return FirebaseManager.Instance.VersionChecked;
        });
        Refresh();
    }

    IEnumerator WaitForSigningDone()
    {
        yield return new WaitUntil(() =>
        {
            return !FacebookManager.Instance.IsSigningIn;
        });
        Refresh();
    }

    IEnumerator WaitForFacebookSignOut()
    {
        yield return new WaitUntil(() =>
        {
            return !FB.IsLoggedIn;
        });
        Refresh();
    }

    /// <summary>
    /// After the Facebook login the screen refreshes first, then requests the username so the
    /// connect event can carry it.
    /// </summary>
    IEnumerator WaitForFacebookConnection()
    {
        yield return new WaitUntil(() => FB.IsLoggedIn);
        Refresh();

        FacebookManager.Instance.GetUsername();
        StartCoroutine(WaitForFacebookUsername());
    }

    IEnumerator WaitForFacebookUsername()
    {
        // Waits for a non-empty name for at most 3 seconds of real time, which is unaffected by
        // timeScale. The analytics event is dispatched even if the name is still empty.
        float timestamp = Time.realtimeSinceStartup;
        //Wait until we get Facebook name or something happened with Facebook and we will not get it.
        yield return new WaitUntil(() => !string.IsNullOrEmpty(FacebookManager.Instance.User.name) || Time.realtimeSinceStartup - timestamp > 3.0f);
        Evt<string, string>.Dispatch("GameAnalytics.FacebookConnect", FacebookManager.Instance.User.name, FacebookManager.Instance.User.id);
    }

    IEnumerator WaitForFriendsUpdate()
    {
        yield return new WaitUntil(() =>
        {
            return FacebookManager.Instance.FriendsUpdated;
        });
        Refresh();
    }

    /// <summary>
    /// Waits for the Firebase sign-in behind the not-signed-in panel; GetMissionsFromDBb waits on
    /// the same flag before loading.
    /// </summary>
    IEnumerator WaitForFirebaseConnection()
    {
        yield return new WaitUntil(() =>
        {
            return FirebaseManager.Instance.IsSignedIn;
        });
        Refresh();
    }

    /// <summary>
    /// Loads the weekly mission first and the daily one after, because the local daily pick takes
    /// the weekly mission as an argument. The guard flag is cleared only after both have arrived,
    /// and the final Refresh then runs the full update.
    /// </summary>
    IEnumerator GetMissionsFromDBb()
    {
        if (isGettingMissionsFromDb)
            yield break;

        isGettingMissionsFromDb = true;

        yield return new WaitUntil(() =>
        {
            return FirebaseManager.Instance.IsSignedIn;
        });

        StartCoroutine(GetWeeklyMissionFromDb());
        yield return new WaitUntil(() =>
        {
            return weeklyMission != null;
        });

        StartCoroutine(GetDailyMissionFromDb());
        yield return new WaitUntil(() =>
        {
            return dailyMission != null;
        });

        isGettingMissionsFromDb = false;
        Refresh();
    }

    IEnumerator RefreshAtTheEndOfTheDay()
    {
        // The wait ends 0.1 seconds after the server's next UTC midnight, so the missions are
        // cleared and re-fetched once the day has turned. For example, at 23:59:50 it waits 10.1
        // seconds.
        float bias = 0.1f;
        yield return new WaitUntil(() => DailyChallengeController.isSync);

        DateTime now = FirebaseManager.Instance.Db.GetServerTime();
        DateTime nextDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(1);

        yield return new WaitForSeconds((float)nextDay.Subtract(now).TotalSeconds + bias);
        dailyMission = weeklyMission = null;
        Refresh();
    }

    IEnumerator GetDailyMissionFromDb()
    {
        // The sentinel string marks that the callback has not fired yet. A null or empty id
        // afterwards means no daily map is stored, so one is picked locally from the server time
        // and weekly mission, saved, and read back.
        string response = "firebase_no_response";
        yield return new WaitUntil(() => DailyChallengeController.isSync);
        FirebaseManager.Instance.Db.GetDailyMap((string mapId) => { response = mapId; });
        yield return new WaitWhile(() => { return response == "firebase_no_response"; });

        if (String.IsNullOrEmpty(response))
        {
            ShootingRangeMissionScene mission = ShootingRangeMapManager.GetDailyMission(FirebaseManager.Instance.Db.GetServerTime(), weeklyMission);
            FirebaseManager.Instance.Db.SaveDailyMap(mission.id);
            // The extra frame after saving is needed because a save issued in the app's first
            // frame is otherwise not seen by the re-read below; without it the wait can return an
            // empty id that no mission matches.
            yield return null; //For some reason saving map to database in the first frame of the app will result that the bellow Avaialable mission will not see this mission
            response = "firebase_no_response";
            FirebaseManager.Instance.Db.GetDailyMap((string mapId) => { response = mapId; });
            yield return new WaitWhile(() => { return response == "firebase_no_response"; });

            // An id read back that no local mission has falls back to the pick just saved.
            ShootingRangeMissionScene shootingRangeMission = availableMissions.FirstOrDefault(x => x.id == response) ?? mission;

            if (shootingRangeMission != null)
            {
                dailyMission = shootingRangeMission;
            }
        }
        else
        {
            // A stored id that matches no local mission falls back to the local pick, which is not
            // saved back.
            ShootingRangeMissionScene shootingRangeMission = availableMissions.FirstOrDefault(x => x.id == response) ?? ShootingRangeMapManager.GetDailyMission(FirebaseManager.Instance.Db.GetServerTime(), weeklyMission);

            if (shootingRangeMission != null)
            {
                dailyMission = shootingRangeMission;
            }
        }
    }

    IEnumerator GetWeeklyMissionFromDb()
    {
        // Same flow as the daily fetch, except the local weekly pick depends only on the server
        // time.
        string response = "firebase_no_response";
        yield return new WaitUntil(() => DailyChallengeController.isSync);
        FirebaseManager.Instance.Db.GetWeeklyMap((string mapId) => { response = mapId; });
        yield return new WaitWhile(() => { return response == "firebase_no_response"; });

        if (String.IsNullOrEmpty(response))
        {
            ShootingRangeMissionScene mission = ShootingRangeMapManager.GetWeeklyMission(FirebaseManager.Instance.Db.GetServerTime());
            FirebaseManager.Instance.Db.SaveWeeklyMap(mission.id);
            yield return null; //For some reason saving map to database in the first frame of the app will result that the bellow Avaialable mission will not see this mission
            response = "firebase_no_response";
            FirebaseManager.Instance.Db.GetWeeklyMap((string mapId) => { response = mapId; });
            yield return new WaitWhile(() => { return response == "firebase_no_response"; });

            ShootingRangeMissionScene shootingRangeMission = availableMissions.FirstOrDefault(x => x.id == response) ?? mission;

            if (shootingRangeMission != null)
            {
                weeklyMission = shootingRangeMission;
            }
        }
        else
        {
            // A stored id that matches no local mission falls back to the local weekly pick, again
            // without saving it.
            ShootingRangeMissionScene shootingRangeMission = availableMissions.FirstOrDefault(x => x.id == response) ?? ShootingRangeMapManager.GetWeeklyMission(FirebaseManager.Instance.Db.GetServerTime());

            if (shootingRangeMission != null)
            {
                weeklyMission = shootingRangeMission;
            }
        }
    }

    /// <summary>
    /// Maps the mode to its loaded mission. Playtest mode yields null, and a mode whose mission is
    /// not loaded yet yields null as well.
    /// </summary>
    ShootingRangeMissionScene GetSelectedMission()
    {
        if(SelectedMode == Modes.dailyChallenge)
        {
            return dailyMission;
        }
        else if(SelectedMode == Modes.weeklyChallenge)
        {
            return weeklyMission;
        }
        else
        {
            return null;
        }
    }
}
