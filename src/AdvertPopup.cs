/*
 * Shows rewarded or interstitial ads through Adverts.instance and passes each outcome to the
 * caller's callbacks, running as a queued singleton popup. For rewarded ads it shows a cancellable
 * loading notice until the ad loads and marks itself displayed. On success it dispatches
 * videoAdWatchedEvent. Hide reports the close to analytics and lets the next queued popup show.
 * _popupName holds the name reported to analytics on open and close.
 */
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class AdvertPopup : AbstractSingletonPopup<AdvertPopup>
{
	public const string videoAdWatchedEvent = "AdvertPopup.videoAdWatched";

	/// <summary>
	/// Set only on the rewarded path; Hide checks it so the close reporting and dequeuing run once
	/// per rewarded display.
	/// </summary>
	private bool _isDisplayed;

	public override void Init()
	{
		gameObject.SetActive(false);

		foreach (Transform t in gameObject.transform)
		{
			t.gameObject.SetActive(true);
		}
	}

	private static PopupLoader.PopupDelegate<ConfirmMonit> cpp;
	private string _popupName = string.Empty;
	public void Show(Adverts.Type adType, string adUnitID, System.Action completeHandler = null, System.Action closedHandler = null, System.Action failHandler = null, bool queue = true)
	{
		//check ad instance is missing
		if (Adverts.instance == null)
		{
			if (failHandler != null) failHandler();
			return;
		}

		//check interstitial
		if ((adType == Adverts.Type.interstitial) && 
		    (!UserPreferences.ShowInterstitials || !Adverts.instance.IsInterstitialAvailable(adUnitID)))
		{
			if (failHandler != null) failHandler();
			return;
		}

		_popupName = "AdvertPopupNoName";
		//show ad
		switch (adType)
		{
			case Adverts.Type.rewarded:
			{
				// The five arguments after queue match what ShowDequeuedPopup unpacks. When the
				// base Show returns false, this call ends without showing the ad.
				if (!Show (queue, adType, adUnitID, completeHandler, closedHandler, failHandler)) return;

				_isDisplayed = true;

				_popupName = "RewardedPopup";

				ShowLoadingPopup();

				// On completion the event is dispatched before hiding; on close the popup is
				// hidden before closedHandler runs.
				Adverts.instance.ShowRewarded(
				onComplete: () =>
				{
					if (completeHandler != null) completeHandler();
					Evt.Dispatch (videoAdWatchedEvent);
					Hide();
				},
				onClosed: () =>
				{
					Hide();
					if (closedHandler != null) closedHandler();
				},
				onFailed: () =>
				{
					// On failure the loading notice is removed, and a no-internet notice is added
					// only when the network is unreachable.
					HideLoadingPopup();

					if (Application.internetReachability == NetworkReachability.NotReachable ) 
					{
						ShowNoInternetPopup();
					}

					Hide();
					if (failHandler != null) failHandler();
				},
				onOpened: () => { OnIntroFinish(); },
				onLoaded: () => 
				{
					HideLoadingPopup();
					// Once the ad has loaded, the popup is put back on screen after the loading notice
					// has been removed.
					if (base.gameObject != null)
						base.gameObject.SetActive(true);
				});
			}
			break;

			case Adverts.Type.interstitial:
			{
				//dont show interstitial when any popup is shown
				if (AnyPopupsDisplyed()) return;

				_popupName = "InterstitialPopup";

				// This path never sets _isDisplayed, so Hide does nothing for interstitials.
				Adverts.instance.ShowInterstitial(adUnitID, 
				onFinished: () =>
				{
					if (completeHandler != null) completeHandler();
					if (closedHandler != null) closedHandler();
				},
				onFailed: () => 
				{
					if (failHandler != null) failHandler();
				},
				onOpened: () => { OnIntroFinish(); });
			}
			break;
		}
	}

	private IEnumerator SimulateAdOpened(float delay)
	{
		// Waits delay seconds, then does what the real onOpened path does and also removes the
		// loading notice.
		yield return new WaitForSeconds(delay);
		HideLoadingPopup();
		OnIntroFinish();
	}

	private IEnumerator SimulateAdClosed(float delay, System.Action closedHandler)
	{
		yield return new WaitForSeconds(delay);
		Hide();
		if (closedHandler != null) closedHandler();
	}

	private IEnumerator SimulateAdSuccess(float delay, System.Action completeHandler)
	{
		yield return new WaitForSeconds(delay);
		if (completeHandler != null) completeHandler();
		Evt.Dispatch (videoAdWatchedEvent);
	}

	private IEnumerator SimulateAdFailed(float delay, System.Action failHandler = null)
	{
		yield return new WaitForSeconds(delay);

		HideLoadingPopup();

		if (Application.internetReachability == NetworkReachability.NotReachable ) 
		{
			ShowNoInternetPopup();
		}

		Hide();
		if (failHandler != null) failHandler();
	}

	public override void Hide()
	{
		// Repeated calls, such as onComplete followed by onClosed, report the close and dequeue
		// only once.
		if (!_isDisplayed) return;

		_popupName = "AdvertPopupClosed";

		if (base.gameObject != null)
		{
			base.gameObject.SetActive(false);
		}

		OnOutroFinish();

		_isDisplayed = false;
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		// The queue flag is not in the array, so the replayed Show uses its default of true.
		if (showParams != null && showParams.Length == 5)
		{
			Show((Adverts.Type)showParams[0], (string)showParams[1], (System.Action)showParams[2], (System.Action)showParams[3], (System.Action)showParams[4]);
		}
	}

	#region POPUP LOADERS

	private void ShowNoInternetPopup()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> cpp = (monit) => 
		{
			monit.Show(Localization.Get("downloadnointernetheader"), Localization.Get("downloaderrorconnectiondescription"), false);
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(cpp);
	}

	private void ShowLoadingPopup()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> cpp = (monit) => 
		{
			// The lambda parameter gameObject hides the component's own gameObject; pressing the
			// notice's button cancels the rewarded load and hides this popup.
			monit.onConfirmClick = (gameObject) =>
			{
				if (Adverts.instance != null)
					Adverts.instance.KillRewardedLoading();

				Hide();
			};

			monit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("requestingVideo"), Localization.Get("confirmationcancel"), false);
			monit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(cpp);
	}

	private void HideLoadingPopup()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>();
	}


	#endregion	
	
	#region GameView

	//behaviour
	protected override void OnIntroFinish()
	{
		ReportPopupToAnalytics(_popupName);
	}

	protected override void OnOutroFinish()
	{
		ReportPopupClosedToAnalytics(_popupName);

		UnregisterThisPopupDisplayed();

		ShowQueuedPopupIfNeeded();
	}
	#endregion
}
