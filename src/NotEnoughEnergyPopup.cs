/*
 * Runs a popup that tells the player they lack energy, or offers to buy it, and shows a live
 * countdown to the next energy point. Each frame, Update rewrites the timer label. Both Show
 * variants go through the base Show, set which title is visible, then ShowCommon wires the
 * buttons, plays the intro clip and registers an "EnergyRefilled" listener that closes the popup.
 * Hide plays the outro and, when it ends, reports analytics, unblocks the canvas and lets any
 * queued popup appear. Queued requests come back through ShowDequeuedPopup.
 */
using UnityEngine;
using UnityHelpers;
using System;


public class NotEnoughEnergyPopup : AbstractPopup
{
	private const string EnergyAdUnitId = "YOUR_AD_UNIT_ID";

	/// <summary>
	/// Cached by Awake; the Instance getter falls back to a scene lookup when it is still null.
	/// </summary>
	protected static NotEnoughEnergyPopup instance;

	protected EvtDelegate _onSuccess;
	public AnimationClip animationClip;

	public UIButtonDelegate backButton;
	public GameObject buyEnergyTitle;
	public GameObject notEnoughTitle;
	protected UIPanel panel;
	public GameObject refillForEaglesButton;
	public UILabel requiredEagles;
	public UILabel timerAndDescription;

	public GameObject watchAdButton;

	public static NotEnoughEnergyPopup Instance
	{
		get
		{
			if (instance != null)
			{
				return instance;
			}

			// Looks the popup up by object name, caches the component and returns it; logs an
			// error and returns null when no such object exists.
			GameObject instanceGO = GameObject.Find("NotEnoughEnergyPopup");
			if (instanceGO != null)
			{
				instance = instanceGO.GetComponent<NotEnoughEnergyPopup>();
				return instance;
			}
			DDebug.LogError("No NotEnoughEnergyPopup instance available", LogTags.defaultTag);
			return null;
		}
	}

	void Update()
	{
		// Splits the remaining seconds into minutes and seconds. For example, 125 gives "2:05",
		// because seconds get a leading zero only when a minute part is shown. 45 gives just "45".
		long minutes = DailyChallengeController.GetTimeUntilNextEnergy() / 60;
		long seconds = DailyChallengeController.GetTimeUntilNextEnergy() % 60;
		string time = string.Empty;
		if (minutes > 0)
		{
			time += minutes;
			time += ":";
			if (seconds < 10)
			{
				time += "0";
			}
		}
		time += seconds;
		// The localized description receives the time text as its first format argument.
		timerAndDescription.text = string.Format(Localization.Get("energyPopupDescription"), time);
	}

	protected virtual void Awake()
	{
		// The root is switched off so the popup starts hidden, while every direct child is
		// switched on so it appears once the root is activated later.
		instance = this;

		gameObject.SetActive(false);
		foreach (Transform transform in gameObject.transform)
		{
			transform.gameObject.SetActive(true);
		}

		panel = GetComponent<UIPanel>();

		// The refill price is written only once, at wake.
		requiredEagles.text = DailyChallengeController.refillPrice.ToString();
	}

	public virtual void ShowBuyPopup()
	{
		// If the base Show(bool) returns false, the method returns before either title is touched.
		if (!Show(false))
		{
			return;
		}

		notEnoughTitle.SetActive(false);
		buyEnergyTitle.SetActive(true);

		ShowCommon();
	}

	/// <summary>
	/// Passes the required energy, defaulting to 1, to the base Show and reports whether it
	/// accepted.
	/// </summary>
	public virtual bool Show(int energy = 1)
	{
		if (!Show(false, energy))
		{
			return false;
		}

		notEnoughTitle.SetActive(true);
		buyEnergyTitle.SetActive(false);

		ShowCommon();

		return true;
	}

	protected virtual void ShowCommon()
	{
		gameObject.SetActive(true);
		backButton.gameObject.SetActive(true);

		// Set up button.
		backButton.onClickHandler = Hide;

		// An override of UpdateView can return false to cancel showing. The object is then
		// switched off before any animation or listener registration.
		if (!UpdateView())
		{
			gameObject.SetActive(false);
			return;
		}

		// Start the intro animation.
		if (animationClip)
		{
			// OnFinished is assigned before Play, so the end of the intro runs OnIntroFinish and
			// sets the alpha.
			gameObject.SafeComponent<UIClipAnimation>().OnFinished = () =>
				{
					panel.alpha = 1;
					OnIntroFinish();
				};

			gameObject.SafeComponent<UIClipAnimation>().SetAnimationParams(animationClip, null, 0f, 1.1f, true);
			gameObject.SafeComponent<UIClipAnimation>().Play();
		}
		else
		{
			OnIntroFinish();
		};

		// Alpha is forced to 1 right away whether or not a clip plays. After this, an
		// "EnergyRefilled" event closes the popup.
		panel.alpha = 1;

		// Register event listeners.
		Evt.Register("EnergyRefilled", Hide);

		// Dispatch popup displayed event.
		Evt.Dispatch("NotEnoughEnergyPopupShow");
	}

	/// <summary>
	/// The listener is removed on both branches. Without a clip, the method logs an error and
	/// finishes the outro at once. The same clip is replayed with its final flag set to false
	/// instead of true.
	/// </summary>
	public override void Hide()
	{        
		// Start the outro animation.
		if (animationClip)
		{
			gameObject.SafeComponent<UIClipAnimation>().OnFinished = () =>
				{
					panel.alpha = 0;
					OnOutroFinish();
				};

			gameObject.SafeComponent<UIClipAnimation>().SetAnimationParams(animationClip, null, 0f, 1.1f, false);
			gameObject.SafeComponent<UIClipAnimation>().Play();
			Evt.Unregister("EnergyRefilled", Hide);
		}
		else
		{
			Evt.Unregister("EnergyRefilled", Hide);
			DDebug.LogError("Animation clip is null, add animation clip in the inspector in " + gameObject.name, LogTags.animations);
			OnOutroFinish();
		}
		backButton.gameObject.SetActive(false);
	}

	protected virtual bool UpdateView()
	{
		// Handlers are reassigned every time the popup is shown. SafeComponent is used to reach
		// each button's delegate.
		refillForEaglesButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnRefillButtonClicked;
		watchAdButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnWatchAdButtonClicked;
		return true;
	}

	protected virtual void OnRefillButtonClicked()
	{
		// Hides the popup straight after BuyEnergy, without checking its outcome.
		DailyChallengeController.BuyEnergy();
		Hide();
	}

	protected virtual void OnWatchAdButtonClicked()
	{
		// The advert popup is loaded through PopupLoader. When it arrives, it shows a rewarded ad.
		// On success, free energy is added and a confirmation popup follows. If no ad is
		// available, a different message is shown instead.
		PopupLoader.PopupDelegate<AdvertPopup> popupDelegate = (advert) =>
			{
				advert.Show(Adverts.Type.rewarded, EnergyAdUnitId, () => {
					DailyChallengeController.AddFreeEnergy();
					// Show confirmation popup.
					OnRewardGranted();
				}, null, OnRewardedAddsNotAvailable);
			};

		PopupLoader.Instance.GetPopup(popupDelegate);
		// This popup closes right away, without waiting for the advert popup to load.
		Hide();
	}

	private void OnRewardGranted()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> popupDelegate = (confirmMonit) =>
			{
				confirmMonit.Show(Localization.Get("missionRewardsEnergy"),
					Localization.Get("VideoAdPopupRewardEnergy"));
			};

		PopupLoader.Instance.GetPopup(popupDelegate);
	}

	private void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> popupDelegate = (confirmMonit) =>
			{
				confirmMonit.Show(Localization.Get("missionRewardsEnergy"),
					Localization.Get("VideoAdPopupNoAd"));
			};

		PopupLoader.Instance.GetPopup(popupDelegate);
	}

	private void OnFailToReward()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> popupDelegate = (confirmMonit) =>
			{
				confirmMonit.Show(Localization.Get("missionRewardsEnergy"),
					Localization.Get("VideoAdPopupNoReward"));
			};

		PopupLoader.Instance.GetPopup(popupDelegate);
	}

	protected virtual void Clean()
	{
		_onSuccess = null;
	}

	/// <summary>
	/// On intro finish, the popup is reported to analytics and the popup canvas is blocked.
	/// </summary>
	protected override void OnIntroFinish()
	{
		ReportPopupToAnalytics("NotEnoughEnergyPopup");
		PopupCanvasBlocker.Block();
	}

	/// <summary>
	/// The next queued popup is shown before the canvas is unblocked.
	/// </summary>
	protected override void OnOutroFinish()
	{
		ReportPopupClosedToAnalytics("NotEnoughEnergyPopup");
		UnregisterThisPopupDisplayed();
		AbstractPopup.ShowQueuedPopupIfNeeded();
		PopupCanvasBlocker.Unblock();
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		// Null or empty parameters reopen the buy variant. A single parameter must be a boxed int,
		// or the cast throws. Any longer array is ignored.
		if (showParams == null || showParams.Length == 0)
		{
			ShowBuyPopup();
		} else if (showParams.Length == 1)
		{
			var amount = (int) showParams[0];
			Show(amount);
		}

	}

}
