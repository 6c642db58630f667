/*
 * Runs the mission result popup: on show it reads the mission's star flags and the last score
 * results, then a coroutine fills the three star bars one by one as animation events (or the skip
 * button) release them, while reward counters are animated through dispatched events. Non-survival
 * missions pay out base, first-star and second-star cash as each star lands; survival and
 * weapon-trial missions split kills into three wave bars and pay kill and headshot rewards at
 * once. When the stars finish or are skipped, CheckRankUpPopup adds XP once, schedules rank-up,
 * boost and gun reward popups, and turns the next button from a skip into a leave-to-map button.
 * The running cash totals are kept so a rewarded video can double them.
 */
using System.Collections;
using GameAnalyticsSDK;
using UnityEngine;

public partial class MissionSuccessPopup : AbstractPopup
{
	/// <summary>
	/// Same string that CheckRankUpPopup dispatches when the results stop animating and the next
	/// step becomes available.
	/// </summary>
	public const string EVT_NEXT_BTN_APPEARED = "MissionResultNextBtnAppeared";

	private const float RANK_UP_DELAY = 0.5f;

	[SerializeField]
	private AudioClip cashSound;

	[SerializeField]
	private UILabel currentLevel;

	[SerializeField]
	private UILabel missionCompleteLabel;

	[SerializeField]
	private UIButtonDelegate nextButton;

	[SerializeField]
	private UILabel plusCoinValue;

	[SerializeField]
	private UIButtonDelegate retryButton;

	[SerializeField]
	private UIButtonDelegate doubleRewardButton;

	[SerializeField]
	private UILabel headshots;

	[SerializeField]
	private UILabel health;

	[SerializeField]
	private UILabel completion;

	[SerializeField]
	private UILabel moveCash1;

	[SerializeField]
	private UILabel moveCash2;

	[SerializeField]
	private UILabel moveCash3;

	[SerializeField]
	private UISprite headshotStar;

	[SerializeField]
	private UISprite healthStar;

	[SerializeField]
	private UISprite completeStar;

	[SerializeField]
	private UISprite completeIcon;

	[SerializeField]
	private UISprite headshotIcon;

	[SerializeField]
	private UISprite healthIcon;

	[SerializeField]
	private UILabel completeNameLabel;

	[SerializeField]
	private UILabel headshotNameLabel;

	[SerializeField]
	private UILabel healthNameLabel;

	[SerializeField]
	private UISprite headshotProgressBar;

	[SerializeField]
	private UISprite healthProgressBar;

	[SerializeField]
	private UISprite completeProgressBar;

	[SerializeField]
	private ParticleSystem headshotStarParticle;

	[SerializeField]
	private ParticleSystem healthStarParticle;

	[SerializeField]
	private ParticleSystem completeStarParticle;

	[SerializeField]
	private UIWidget completeContent;

	[SerializeField]
	private UIWidget healthContent;

	[SerializeField]
	private UIWidget headshotsContent;

	[SerializeField]
	private MissionSuccessExperienceView experienceView;

	[SerializeField]
	private Shader starShader;

	private UIWidget headshotsWidget;

	private UIWidget healthWidget;

	/// <summary>
	/// Star flags copied from the current mission in SetRewards; they pick the dimmed shader and
	/// particles in AnimateStarCor, gate the star bonuses and decide whether retry is offered.
	/// </summary>
	private bool gotCompleteStar;

	private bool gotHeadshotStar;

	private bool gotHealthStar;

	/// <summary>
	/// Set once SetRewards has run, so a repeated Show does not start a second set of animations.
	/// </summary>
	private bool initialized;

	private bool wasFinished;

	/// <summary>
	/// Makes CheckRankUpPopup run once even though both SkipAnim and the end of AnimateStars call
	/// it.
	/// </summary>
	private bool rankUpChecked;

	/// <summary>
	/// Counts MoveCashCore calls; the count (1, 2, 3) selects which of the three cash labels and
	/// rewards is played.
	/// </summary>
	private int moveCashMetodeCount;

	/// <summary>
	/// Running totals of what the counters have been animated to; the reward animations add to them
	/// and ShowRewardedAd doubles them.
	/// </summary>
	private int lastTotalCashValue;

	private int lastMainRewardCashValue;

	private int lastBonusRewardCashValue;

	private Animator anim;

	/// <summary>
	/// Gates polled by AnimateStars before each bar starts; set by the animation-event methods or
	/// all at once by SkipAnim.
	/// </summary>
	private bool aniamteComplete;

	private bool animateHeadshot;

	private bool animateHealth;

	/// <summary>
	/// Tick counters for the coin pop in FixedUpdate: up to 6 ticks of growth, then up to 6 of
	/// shrinking, each tick changing scale by 1/divider (0.05).
	/// </summary>
	private float counterFadeIn;

	private float counterFadeOut;

	private float counterFadeInLimit = 6f;

	private float counterFadeOutLimit = 6f;

	private float divider = 20f;

	/// <summary>
	/// Scale reached at the end of the growth phase, used as the start of the shrink.
	/// </summary>
	private float scale;

	private bool isBigUp;

	/// <summary>
	/// The next button starts as a skip control and is rewired to OnNextButton once rewards are
	/// settled; the double-reward button exists only for the survival type.
	/// </summary>
	void Awake()
	{
		((Component)retryButton).gameObject.SetActive(false);
		nextButton.onClickHandler = SkipAnim;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.survival)
		{
			((Component)doubleRewardButton).gameObject.SetActive(true);
			doubleRewardButton.onClickHandler = ShowRewardedAd;
		}
		else
		{
			((Component)doubleRewardButton).gameObject.SetActive(false);
		}
		anim = ((Component)this).GetComponent<Animator>();
		headshotsWidget = ((Component)headshots.parent).GetComponent<UIWidget>();
		healthWidget = ((Component)health.parent).GetComponent<UIWidget>();
		((Component)completion.parent).GetComponent<UIWidget>();
		// Survival and weapon-trial results show three waves instead of complete, headshot and
		// health rows.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			// The localize components are removed first so they do not overwrite the survival title
			// and the wave names set below.
			foreach (UILabel label in new[] { missionCompleteLabel, completeNameLabel, headshotNameLabel, healthNameLabel })
			{
				Object.Destroy(((Component)label).GetComponent<UUIExtendedLocalize>());
			}
			missionCompleteLabel.text = Localization.Get("survivalResult", true);
			completeNameLabel.text = Localization.Get("wave", true) + " 1";
			headshotNameLabel.text = Localization.Get("wave", true) + " 2";
			healthNameLabel.text = Localization.Get("wave", true) + " 3";
			completeIcon.spriteName = "ico_shield";
			completeIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			completeIcon.MakePixelPerfect();
			completeIcon.SetDimensions(44, 50);
			completeIcon.SetDirty();
			headshotIcon.spriteName = "ico_shield";
			healthIcon.spriteName = "ico_shield";
		}
		RanksDefinition ranks = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks;
		int rank = ranks.GetRank(UserPreferences.XpCount);
		int xpCurrentRank = ranks.GetXpForRankIndex(rank);
		int xpNextRank = ranks.GetXpForRankIndex(rank + 1);
		// Fraction of the way through the current rank, e.g. 150 XP with the rank starting at 100
		// and the next at 200 gives (150-100)/(200-100) = 0.5.
		float procent = ((float)UserPreferences.XpCount - (float)xpCurrentRank) / ((float)xpNextRank - (float)xpCurrentRank);
		experienceView.InitializeView(rank, UserPreferences.XpCount, xpNextRank, procent);
	}

	/// <summary>
	/// Ends the intro at once: fires the animator's skip trigger, settles XP and rewards now, and
	/// opens all three star gates so AnimateStars runs through without waiting for animation
	/// events.
	/// </summary>
	private void SkipAnim()
	{
		anim.SetTrigger("Skip");
		CheckRankUpPopup();
		AnimateHealthStarAnimEvent();
		AnimateHeadshotStarAnimEvent();
		AnimateCompleteStarAnimEvent();
	}

	/// <summary>
	/// When the base Show refuses, nothing is set up; timeScale is forced to 1 first because the
	/// reward coroutines wait on WaitForSeconds and WaitForFixedUpdate, which stall under a zero
	/// time scale.
	/// </summary>
	public void Show()
	{
		if (!base.Show(false, new object[0]))
		{
			return;
		}
		if (!initialized)
		{
			Time.timeScale = 1f;
			SetRewards();
		}
	}

	/// <summary>
	/// Closes the popup by unloading it through PopupLoader rather than through the base Hide.
	/// </summary>
	public override void Hide()
	{
		PopupLoader.Instance.UnloadPopup<MissionSuccessPopup>();
	}

	/// <summary>
	/// Reads whether the mission had been finished before this run (CheckRankUpPopup uses this to
	/// decide on reward popups), fills the star flags, then starts the star coroutine and the
	/// opening cash animations.
	/// </summary>
	public void SetRewards()
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission != null)
		{
			wasFinished = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.Finished;
		}
		else
		{
			wasFinished = false;
		}
		float headshotKills;
		float total;
		float procentHp;
		// Without a ScoreManager fixed test values stand in for the results.
		if (ScoreManager.Instance != null)
		{
			headshotKills = ScoreManager.lastResults["HeadshotKillCount"];
			total = ScoreManager.lastResults["KillCount"];
			procentHp = Object.FindObjectOfType<PlayerHealth>().Health;
		}
		else
		{
			headshotKills = 10f;
			total = 20f;
			procentHp = 0.5f;
		}
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarComplete)
			{
				((Component)completeStar).gameObject.SetActive(true);
				gotCompleteStar = true;
			}
			if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarHeadshots)
			{
				((Component)headshotStar).gameObject.SetActive(true);
				gotHeadshotStar = true;
			}
			if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarHealth)
			{
				((Component)healthStar).gameObject.SetActive(true);
				gotHealthStar = true;
			}
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!", LogTags.defaultTag);
			gotHeadshotStar = true;
			gotHealthStar = false;
		}
		initialized = true;
		// Ratio of headshot kills to all kills, e.g. 10 of 20 gives 0.5; zero kills gives 0
		// instead of dividing by zero.
		float headshotProgress = ((total != 0f) ? (headshotKills / total) : 0f);
		ResetCashValues();
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			float killCount = ScoreManager.lastResults["KillCount"];
			// Kills are measured against the survival enemy count and split into three thirds, one
			// per wave bar.
			float limit = GameConsts.SURVIVAL_ENEMIES_COUNT;
			float percent = killCount / limit;
			// Each bar shows its third scaled to 0..1: at percent 0.5 the first bar is 1, the
			// second (0.5-1/3)*3 = 0.5 and the third 0; at percent 0.8 the third becomes
			// (0.8-2/3)*3 ≈ 0.4.
			StartCoroutine(AnimateStars((!(percent >= 1f / 3f)) ? Mathf.Clamp01(percent * 3f) : 1f, (!(percent >= 2f / 3f)) ? Mathf.Clamp01((percent - 1f / 3f) * 3f) : 1f, (!(percent >= 1f)) ? (Mathf.Clamp01(percent - 2f / 3f) * 3f) : 1f));
		}
		else
		{
			// In normal missions the complete bar always fills, while headshots use the kill ratio
			// and health uses the player's remaining health value.
			StartCoroutine(AnimateStars(1f, headshotProgress, procentHp));
		}
		// Survival pays kill and headshot cash at once here; other missions start with the kill
		// bonus and add the rest per star through MoveCashCore.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			AnimateTotalAndRewardSurvival();
			AnimateBonusSurvival();
		}
		else
		{
			AnimateBonusAndTotal();
		}
	}

	/// <summary>
	/// Retry is offered only after the tutorial, outside weapon trials, and while the headshot or
	/// the health star is still missing.
	/// </summary>
	public void CheckIfTurnOnRetryButton()
	{
		if (TutorialManager.TutorialPassed() && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.weaponTrial)
		{
			if (!gotHeadshotStar || !gotHealthStar)
			{
				((Behaviour)retryButton).enabled = true;
				((Component)retryButton).gameObject.SetActive(true);
			}
			else
			{
				((Behaviour)retryButton).enabled = false;
				((Component)retryButton).gameObject.SetActive(false);
			}
		}
		else
		{
			((Behaviour)retryButton).enabled = false;
			((Component)retryButton).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Settles XP once: without a rank up the XP is added and animated now; with a rank up it is
	/// added only when the scheduled rank-up reward runs.
	/// </summary>
	public void CheckRankUpPopup()
	{
		if (rankUpChecked)
		{
			return;
		}
		rankUpChecked = true;
		Evt.Dispatch("MissionResultNextBtnAppeared");
		RanksDefinition ranksDef = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks;
		int addedXp = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.GetExpectedXP();
		int expAfterAdd = UserPreferences.XpCount + addedXp;
		int expBeforeAdd = UserPreferences.XpCount;
		int currentRank = ranksDef.GetRank(UserPreferences.XpCount);
		int newRank = ranksDef.GetRank(UserPreferences.XpCount + addedXp);
		int expAtCurrentRank = ranksDef.GetXpForRankIndex(currentRank);
		int expAtNextRank = ranksDef.GetXpForRankIndex(currentRank + 1);
		// Both bar positions are measured within the current rank, e.g. 150 XP plus 80 in a
		// 100..200 rank gives from 0.5 to 1.3; a to value past 1 goes with a rank up.
		float progressBarFrom = ((float)expBeforeAdd - (float)expAtCurrentRank) / ((float)expAtNextRank - (float)expAtCurrentRank);
		float progressBarTo = ((float)expAfterAdd - (float)expAtCurrentRank) / ((float)expAtNextRank - (float)expAtCurrentRank);
		bool isRankup = newRank > currentRank;
		if (!isRankup)
		{
			UserPreferences.XpCount += addedXp;
			experienceView.AnimateNoRankUp(addedXp, progressBarFrom, progressBarTo, expBeforeAdd, expAfterAdd, expAtNextRank);
		}
		// Reward popups are considered only for survival or weapon trial, or for a mission that
		// was not finished before; the next button stays hidden until CheckRewards shows it.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial || !wasFinished)
		{
			bool popupsScheduled = false;
			((Component)nextButton).gameObject.SetActive(false);
			if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.BoostSampleReward || isRankup || UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward != null)
			{
				// Runs once the RewardsController popup is loaded; with a rank up, the rank-up
				// reward is queued after the experience bar animation completes.
				PopupLoader.PopupDelegate<RewardsController> del = delegate(RewardsController rewards)
				{
					if (isRankup)
					{
						experienceView.AnimateRankUp(addedXp, progressBarFrom, expBeforeAdd, expAfterAdd, expAtNextRank, delegate
						{
							// Set before CheckRewards so the rank-up entry counts as a scheduled
							// popup and the summary event is not fired early.
							popupsScheduled = true;
							// Hard currency before the rank-up reward, so the analytics event can
							// report how much that reward granted.
							int eaglesBalance = (int)UserPreferences.HardCurrency;
							RewardsController.RewardsSchedule.Add(delegate
							{
								rewards.SetRankUpReward(newRank, delegate
								{
									int value = (int)(UserPreferences.HardCurrency - eaglesBalance);
									Evt<string, float>.Dispatch("GameAnalytics.LevelUp", ranksDef.GetRankName(newRank), value);
								});
								UserPreferences.XpCount += addedXp;
								rewards.Show(RewardsController.Type.rankUp);
							});
							popupsScheduled = CheckRewards(popupsScheduled, rewards);
						});
					}
					else
					{
						popupsScheduled = CheckRewards(popupsScheduled, rewards);
					}
				};
				PopupLoader.Instance.GetPopup(del);
			}
			else
			{
				((Component)nextButton).gameObject.SetActive(true);
				nextButton.onClickHandler = OnNextButton;
				CheckIfTurnOnRetryButton();
				OnPopupsDisplayed();
			}
		}
		// Called on every path, including repeat completions.
		UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.UpdateFinalReward();
		// A rank up leaves the next button to CheckRewards; otherwise it becomes the leave button
		// here.
		if (!isRankup)
		{
			nextButton.onClickHandler = OnNextButton;
			CheckIfTurnOnRetryButton();
		}
	}

	/// <summary>
	/// Marks the mission finished before switching to the world view and closing.
	/// </summary>
	private void OnNextButton()
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.Finished = true;
		}
		SwitchSceneMapButton.SwitchScene(false, "worldView");
		Hide();
	}

	private void OnPopupsDisplayed()
	{
		Evt.Dispatch("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED");
	}

	/// <summary>
	/// Public flag setters for animation events; each opens one gate that AnimateStars waits on.
	/// </summary>
	public void AnimateHealthStarAnimEvent()
	{
		animateHealth = true;
	}

	public void AnimateHeadshotStarAnimEvent()
	{
		animateHeadshot = true;
	}

	public void AnimateCompleteStarAnimEvent()
	{
		aniamteComplete = true;
	}

	/// <summary>
	/// Plays complete, headshot and health bars in that order, each waiting for its gate flag and
	/// fading its row in first; the percentage events carry start value, end value and two timing
	/// values. After a short pause it settles XP and rewards and marks the mission finished.
	/// </summary>
	private IEnumerator AnimateStars(float completeProgress, float headshotProgress, float healthProgress)
	{
		while (!aniamteComplete)
		{
			yield return null;
		}
		// Survival rows earn a star from a full wave bar; other missions use the star flags read
		// from the mission.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			Evt<float, float, float, float>.Dispatch("CompletePercentageEvt", 0f, completeProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(completeStar, completeProgressBar, completeProgress, completeStarParticle, completeContent, completeProgress >= 1f));
			while (!animateHeadshot)
			{
				yield return null;
			}
			StartCoroutine(FadeInWidget(headshotsWidget));
			yield return StartCoroutine(FadeInWidget(headshotsContent));
			Evt<float, float, float, float>.Dispatch("HeadshotsPercentageEvt", 0f, headshotProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(headshotStar, headshotProgressBar, headshotProgress, headshotStarParticle, headshotsContent, headshotProgress >= 1f));
			while (!animateHealth)
			{
				yield return null;
			}
			StartCoroutine(FadeInWidget(healthWidget));
			yield return StartCoroutine(FadeInWidget(healthContent));
			Evt<float, float, float, float>.Dispatch("HealthStarPercentageEvt", 0f, healthProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(healthStar, healthProgressBar, healthProgress, healthStarParticle, healthContent, healthProgress >= 1f));
		}
		else
		{
			Evt<float, float, float, float>.Dispatch("CompletePercentageEvt", 0f, completeProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(completeStar, completeProgressBar, completeProgress, completeStarParticle, completeContent, gotCompleteStar));
			while (!animateHeadshot)
			{
				yield return null;
			}
			StartCoroutine(FadeInWidget(headshotsWidget));
			yield return StartCoroutine(FadeInWidget(headshotsContent));
			Evt<float, float, float, float>.Dispatch("HeadshotsPercentageEvt", 0f, headshotProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(headshotStar, headshotProgressBar, headshotProgress, headshotStarParticle, headshotsContent, gotHeadshotStar));
			while (!animateHealth)
			{
				yield return null;
			}
			StartCoroutine(FadeInWidget(healthWidget));
			yield return StartCoroutine(FadeInWidget(healthContent));
			Evt<float, float, float, float>.Dispatch("HealthStarPercentageEvt", 0f, healthProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(healthStar, healthProgressBar, healthProgress, healthStarParticle, healthContent, gotHealthStar));
		}
		yield return new WaitForSeconds(0.5f);
		CheckRankUpPopup();
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.Finished = true;
		}
	}

	/// <summary>
	/// A missed star gets its own copied atlas and material with the star shader, so sprites
	/// sharing the original atlas keep their look; the bar fills in steps of 0.05 per fixed update
	/// up to maxProgress, then the star appears, fades in and shrinks from 10x to 1x over ten
	/// steps.
	/// </summary>
	private IEnumerator AnimateStarCor(UISprite star, UISprite progressBar, float maxProgress, ParticleSystem starParticles, UIWidget widget, bool gotStar)
	{
		if (!gotStar)
		{
			Material newMat = Object.Instantiate(star.atlas.spriteMaterial);
			UIAtlas newAtlas = Object.Instantiate(star.atlas);
			newMat.shader = starShader;
			newMat.SetFloat("_Factor", 1f);
			star.atlas = newAtlas;
			star.atlas.spriteMaterial = newMat;
			star.MarkAsChanged();
		}
		for (float progress = 0f; progress <= maxProgress; progress += 0.05f)
		{
			progressBar.fillAmount = progress;
			yield return new WaitForFixedUpdate();
		}
		yield return new WaitForFixedUpdate();
		((Component)star).gameObject.SetActive(true);
		// Only non-survival missions pay cash per star; survival cash was already dispatched in
		// SetRewards.
		if (!UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			MoveCashCore();
		}
		StartCoroutine(FadeInStar(star, gotStar));
		StartCoroutine(FadeOutWidget(widget));
		for (float scale = 10f; scale >= 1f; scale -= 1f)
		{
			((Component)star).transform.localScale = Vector3.one * scale;
			yield return new WaitForFixedUpdate();
		}
		if (gotStar)
		{
			// Particles play only for an earned star.
			starParticles.Play();
		}
	}

	/// <summary>
	/// Called once per star in bar order: the first call shows the base mission reward, the second
	/// the headshot star bonus and the third the health star bonus; a zero bonus sets its label but
	/// plays nothing.
	/// </summary>
	private void MoveCashCore()
	{
		moveCashMetodeCount++;
		if (moveCashMetodeCount == 1)
		{
			moveCash1.text = ReturnExpectedCash().ToString();
			CashMoveAnim.Play();
			StartCoroutine(AnimateExpectedReward());
			return;
		}
		if (moveCashMetodeCount == 2)
		{
			moveCash3.text = ReturnBonusStarRewardFirst().ToString();
			if (ReturnBonusStarRewardFirst() > 0)
			{
				cashMoveAnim2.Play();
				StartCoroutine(AnimateFirstStarReward());
			}
			return;
		}
		if (moveCashMetodeCount == 3)
		{
			moveCash2.text = ReturnBonusStarRewardSecond().ToString();
			if (ReturnBonusStarRewardSecond() > 0)
			{
				CashMoveAnim3.Play();
				StartCoroutine(AnimateSecondStarReward());
			}
		}
	}

	/// <summary>
	/// The reward amounts are captured when the ad popup loads; on success the counters animate to
	/// twice their values and one more total is added as soft currency, so the player ends with
	/// double.
	/// </summary>
	private void ShowRewardedAd()
	{
		PopupLoader.PopupDelegate<AdvertPopup> del = delegate(AdvertPopup advert)
		{
			int bonusReward = lastBonusRewardCashValue;
			int mainReward = lastMainRewardCashValue;
			int totalReward = lastTotalCashValue;
			advert.Show(Adverts.Type.rewarded, "YOUR_AD_UNIT_ID", delegate
			{
				Evt<float, float, float, float>.Dispatch("BonusReward", bonusReward, bonusReward * 2, 0.6f, 0.04f);
				Evt<float, float, float, float>.Dispatch("MainReward", mainReward, mainReward * 2, 0.4f, 0.04f);
				Evt<float, float, float, float>.Dispatch("AllReward", totalReward, totalReward * 2, 0.4f, 0.04f);
				if ((bool)doubleRewardButton)
				{
					((Component)doubleRewardButton).gameObject.SetActive(false);
				}
				UserPreferences.SoftCurrency += totalReward;
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "doubleMissionRewardForVideoBonus", totalReward, 0);
				OnRewardGranted(totalReward, isHardCurrency: false);
			}, null, delegate
			{
				OnRewardedAddsNotAvailable();
			}, false);
		};
		PopupLoader.Instance.GetPopup(del);
	}

	private void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> del = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("VideoAdPopupHeaderGold", true), Localization.Get("VideoAdPopupNoAd", true), false);
		};
		PopupLoader.Instance.GetPopup(del);
	}

	/// <summary>
	/// Picks the soft-currency header for gold rewards and fills the amount into the localized
	/// message.
	/// </summary>
	private void OnRewardGranted(int reward, bool isHardCurrency = true)
	{
		string headerKey = "VideoAdPopupHeader";
		if (!isHardCurrency)
		{
			headerKey = "VideoAdPopupHeaderGold";
		}
		PopupLoader.PopupDelegate<ConfirmMonit> del = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get(headerKey, true), string.Format(Localization.Get("videoadpopuprewardgold", true), reward), false);
		};
		PopupLoader.Instance.GetPopup(del);
	}

	private void ResetCashValues()
	{
		moveCash1.text = "0";
		moveCash2.text = "0";
		moveCash3.text = "0";
	}

	/// <summary>
	/// The base mission reward shown on the first cash label; 0 without a ChallengeBalance.
	/// </summary>
	private int ReturnExpectedCash()
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			return UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.GetMainReward();
		}
		return 0;
	}

	/// <summary>
	/// Star bonus is the mission's star count multiplied by the set's reward per star, and 0 when
	/// the star was not earned.
	/// </summary>
	private int ReturnBonusStarRewardFirst()
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && gotHeadshotStar)
		{
			return UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForFirstStars * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
		}
		return 0;
	}

	private int ReturnBonusStarRewardSecond()
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && gotHealthStar)
		{
			return UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForSecondStars * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
		}
		return 0;
	}

	private IEnumerator FadeInStar(UISprite star, bool fully = true)
	{
		float alpha = 0f;
		while (alpha <= 1f)
		{
			star.color = new Color(star.color.r, star.color.g, star.color.b, alpha);
			yield return new WaitForFixedUpdate();
			alpha += 0.05f;
		}
	}

	/// <summary>
	/// Alpha climbs 0.1 per fixed update; the final assignment pins it at exactly 1 whatever the
	/// float steps reach.
	/// </summary>
	private IEnumerator FadeInWidget(UIWidget widget)
	{
		float alpha = 0f;
		while (alpha <= 1f)
		{
			widget.alpha = alpha;
			yield return new WaitForFixedUpdate();
			alpha += 0.1f;
		}
		widget.alpha = 1f;
	}

	/// <summary>
	/// Alpha drops 0.2 per fixed update and ends pinned at 0.
	/// </summary>
	private IEnumerator FadeOutWidget(UIWidget widget)
	{
		float alpha = 1f;
		while (alpha >= 0f)
		{
			widget.alpha = alpha;
			yield return new WaitForFixedUpdate();
			alpha -= 0.2f;
		}
		widget.alpha = 0f;
	}

	/// <summary>
	/// The base reward counts only when the main task is done or the mission is survival or weapon
	/// trial; otherwise 0 is added.
	/// </summary>
	private IEnumerator AnimateExpectedReward()
	{
		yield return new WaitForSeconds(0.2f);
		float duration = 0.4f;
		float interval = 0.04f;
		int mainReward;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			mainReward = (((UnityHelpers.MonoSingleton<ChallengeBalance>.instance.mainTask != null && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.mainTask.IsDone()) || UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial) ? UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.GetMainReward() : 0);
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!", LogTags.defaultTag);
			mainReward = 1000;
		}
		BigUp();
		// Extends the total from where the kill bonus left it, e.g. 300 bonus plus 1000 base
		// animates 300 to 1300.
		Evt<float, float, float, float>.Dispatch("AllReward", lastTotalCashValue, lastTotalCashValue + mainReward, duration, interval);
		Evt<float, float, float, float>.Dispatch("MainReward", 0f, mainReward, duration, interval);
		lastMainRewardCashValue = mainReward;
		lastTotalCashValue += mainReward;
	}

	/// <summary>
	/// Coin pop: scale grows 1.05, 1.10 … 1.30 over six ticks, counterFadeIn is then pushed to 7 to
	/// mark the peak, and the shrink runs 1.25 … 1.00 over six more ticks before everything resets;
	/// the exact float comparisons hold because the counters only move in whole steps.
	/// </summary>
	private void FixedUpdate()
	{
		if (isBigUp)
		{
			if (counterFadeIn < counterFadeInLimit)
			{
				counterFadeIn += 1f;
				((Component)plusCoinValue).transform.localScale = new Vector3(1f + counterFadeIn / divider, 1f + counterFadeIn / divider, ((Component)plusCoinValue).transform.localScale.z);
			}
			if (Mathf.Abs(counterFadeIn - counterFadeInLimit) < float.Epsilon)
			{
				scale = ((Component)plusCoinValue).transform.localScale.x;
				counterFadeIn = counterFadeInLimit + 1f;
			}
			if (counterFadeOut < counterFadeOutLimit && Mathf.Abs(counterFadeIn - (counterFadeInLimit + 1f)) < float.Epsilon)
			{
				counterFadeOut += 1f;
				((Component)plusCoinValue).transform.localScale = new Vector3(scale - counterFadeOut / divider, scale - counterFadeOut / divider, ((Component)plusCoinValue).transform.localScale.z);
			}
			if (Mathf.Abs(counterFadeOut - counterFadeOutLimit) < float.Epsilon)
			{
				isBigUp = false;
				counterFadeIn = 0f;
				counterFadeOut = 0f;
			}
		}
	}

	/// <summary>
	/// Restarts the coin pop from the beginning, even if one is already running.
	/// </summary>
	private void BigUp()
	{
		isBigUp = true;
		counterFadeIn = 0f;
		counterFadeOut = 0f;
	}

	/// <summary>
	/// Adds the headshot star bonus to both the main and total counters after a delay; with no star
	/// it still pops the coin but adds nothing.
	/// </summary>
	private IEnumerator AnimateFirstStarReward()
	{
		yield return new WaitForSeconds(0.8f);
		int mainReward = 0;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			if (gotHeadshotStar)
			{
				mainReward += UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForFirstStars * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
				Evt<float, float, float, float>.Dispatch("MainReward", lastMainRewardCashValue, lastMainRewardCashValue + mainReward, 0.4f, 0.04f);
			}
			else
			{
				mainReward = 0;
			}
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!", LogTags.defaultTag);
			mainReward = 1000;
		}
		BigUp();
		Evt<float, float, float, float>.Dispatch("AllReward", lastTotalCashValue, lastTotalCashValue + mainReward, 0.4f, 0.04f);
		lastTotalCashValue += mainReward;
		lastMainRewardCashValue += mainReward;
	}

	/// <summary>
	/// Same as the first star for the health bonus with a longer delay; the cash sound plays once
	/// the main counter has had its duration to run.
	/// </summary>
	private IEnumerator AnimateSecondStarReward()
	{
		yield return new WaitForSeconds(1f);
		int mainReward = 0;
		float duration = 0.4f;
		float interval = 0.04f;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			if (gotHealthStar)
			{
				mainReward += UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForSecondStars * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
				Evt<float, float, float, float>.Dispatch("MainReward", lastMainRewardCashValue, lastMainRewardCashValue + mainReward, duration, interval);
			}
			else
			{
				mainReward = 0;
			}
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!", LogTags.defaultTag);
			mainReward = 100;
		}
		BigUp();
		Evt<float, float, float, float>.Dispatch("AllReward", lastTotalCashValue, lastTotalCashValue + mainReward, duration * 1.6f, interval);
		lastTotalCashValue += mainReward;
		lastMainRewardCashValue += mainReward;
		UnityHelpers.Delayed.Call(duration, delegate
		{
			NGUITools.PlaySound(cashSound);
		});
	}

	/// <summary>
	/// Kill bonus for normal missions, reward per kill times kill count; it starts the total and
	/// bonus counters from zero, and later star rewards add on top.
	/// </summary>
	public void AnimateBonusAndTotal()
	{
		int reward = 0;
		if (ScoreManager.Instance != null)
		{
			reward += UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForKillsInMissions * ScoreManager.Instance.KillCount;
		}
		else
		{
			DDebug.LogWarning("Score manager does not exist, setting test values!", LogTags.defaultTag);
			reward = 500;
		}
		float duration = 0.4f;
		float interval = 0.04f;
		Evt<float, float, float, float>.Dispatch("BonusReward", 0f, reward, duration * 1.5f, interval);
		Evt<float, float, float, float>.Dispatch("AllReward", 0f, reward, duration * 1.5f, interval);
		lastTotalCashValue = reward;
		lastBonusRewardCashValue = reward;
		UnityHelpers.Delayed.Call(duration, delegate
		{
			NGUITools.PlaySound(cashSound);
		});
	}

	/// <summary>
	/// Survival main reward comes from kills and the bonus from headshots; the total counter shows
	/// both, e.g. 1000 + 500 gives 1500.
	/// </summary>
	public void AnimateTotalAndRewardSurvival()
	{
		int mainReward = 0;
		int bonusReward = 0;
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists)
		{
			mainReward = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills * ScoreManager.Instance.KillCount;
			bonusReward = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!", LogTags.defaultTag);
			mainReward = 1000;
			bonusReward = 500;
		}
		float duration = 0.6f;
		float interval = 0.04f;
		Evt<float, float, float, float>.Dispatch("MainReward", 0f, mainReward, duration, interval);
		Evt<float, float, float, float>.Dispatch("AllReward", 0f, mainReward + bonusReward, duration * 1.6f, interval);
		lastBonusRewardCashValue = bonusReward;
		lastMainRewardCashValue = mainReward;
		lastTotalCashValue = mainReward + bonusReward;
		UnityHelpers.Delayed.Call(duration, delegate
		{
			NGUITools.PlaySound(cashSound);
		});
	}

	/// <summary>
	/// Animates only the bonus counter; the totals were stored by AnimateTotalAndRewardSurvival.
	/// </summary>
	public void AnimateBonusSurvival()
	{
		int bonusReward = 0;
		if (ScoreManager.Instance != null)
		{
			bonusReward = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
		}
		else
		{
			DDebug.LogWarning("Score manager does not exist, setting test values!", LogTags.defaultTag);
			bonusReward = 500;
		}
		float duration = 0.6f;
		float interval = 0.04f;
		Evt<float, float, float, float>.Dispatch("BonusReward", 0f, bonusReward, duration, interval);
		UnityHelpers.Delayed.Call(duration, delegate
		{
			NGUITools.PlaySound(cashSound);
		});
	}

	/// <summary>
	/// Queues boost and gun reward popups, fires the summary event itself only when nothing at all
	/// was queued (including a rank up), starts the schedule and then enables the next and retry
	/// buttons; the returned flag tells the caller whether anything was queued.
	/// </summary>
	private bool CheckRewards(bool popupsScheduled, RewardsController rewards)
	{
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.BoostSampleReward)
		{
			popupsScheduled = true;
			RewardsController.RewardsSchedule.Add(delegate
			{
				rewards.SetBoostRewards("missionSuccessBonus");
				rewards.Show(RewardsController.Type.basicBox);
			});
		}
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward != null)
		{
			popupsScheduled = true;
			RewardsController.RewardsSchedule.Add(delegate
			{
				rewards.SetGunReward(UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward);
				rewards.Show(RewardsController.Type.basicBox);
			});
		}
		if (!popupsScheduled)
		{
			OnPopupsDisplayed();
		}
		rewards.StartSchedule();
		// The survival finish counter is raised each time reward popups are processed for a
		// survival mission.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.survival)
		{
			UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.UpdateSurvivalMissionFinishedCounter();
		}
		((Component)nextButton).gameObject.SetActive(true);
		nextButton.onClickHandler = OnNextButton;
		CheckIfTurnOnRetryButton();
		return popupsScheduled;
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		// Show queues no parameters, so the replay is the same parameterless Show.
		if (showParams == null || showParams.Length == 0)
		{
			Show();
		}
	}

	public void SetTitle(string title)
	{
		missionCompleteLabel.text = title;
	}

	/// <summary>
	/// Holds the event name OnPopupsDisplayed dispatches.
	/// </summary>
	public struct Events
	{
		public const string SUMMARY_POPUPS_DISPLAYED = "PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED";
	}
}
