/*
 * Shows Google Mobile Ads interstitial and rewarded video ads one at a time, with the shared
 * _adDisplayed flag refusing any new show while one is underway. Interstitials are cached per unit
 * ID in CachedInterstitials, loaded on demand and reloaded after they close or fail. Rewarded ads
 * use the SDK's RewardBasedVideoAd instance: PreloadRewarded can fetch one early, and ShowRewarded
 * then joins that preload, shows the ready ad or starts its own load. SDK event handlers queue the
 * caller's callbacks through Loom.QueueOnMainThread and then clear the stored callbacks and the
 * display flag. Timeout coroutines report a failure if an interstitial does not open within 4
 * seconds or a rewarded load does not finish within 30.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GoogleMobileAds;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

public class Adverts : UnityHelpers.MonoSingleton<Adverts>
{
	public enum Type
	{
		rewarded,
		interstitial
	}

	/// <summary>
	/// Ad unit ID strings passed to the SDK; interstitial IDs come from callers, while both
	/// rewarded loads in this class request FOR_ENERGY.
	/// </summary>
	public struct UnitID
	{
		public const string FOR_DOUBLE_REWARD = "YOUR_ADMOB_DOUBLE_REWARD_UNIT_ID";
		public const string FOR_HARD_CURRENCY = "YOUR_ADMOB_HARD_CURRENCY_UNIT_ID";
		public const string FOR_ENERGY = "YOUR_ADMOB_ENERGY_UNIT_ID";
		public const string MAIN_MENU = "YOUR_ADMOB_MAIN_MENU_UNIT_ID";
		public const string MAP = "YOUR_ADMOB_MAP_UNIT_ID";
		public const string MISSION_COMPLETE = "YOUR_ADMOB_MISSION_COMPLETE_UNIT_ID";
		public const string MISSION_FAILED = "YOUR_ADMOB_MISSION_FAILED_UNIT_ID";
	}

	/// <summary>
	/// Seconds a rewarded load or preload may run before RewardedTimeout reports failure and drops
	/// the ad; the ad starting, loading during a preload, or failing stops it first.
	/// </summary>
	private const float REWARDED_TIMEOUT = 30;
	/// <summary>
	/// Seconds between calling Show on an interstitial and its opening event before
	/// InterstitialTimeout fails the show and destroys the cached ad.
	/// </summary>
	private const float INTERSTITIAL_TIMEOUT = 4;

	/// <summary>
	/// Shared by both ad kinds: set once a show is underway and cleared by ClearInterstitial or
	/// ClearRewarded; while true, both Show methods fail at once and IsInterstitialAvailable
	/// returns false.
	/// </summary>
	bool _adDisplayed;

	InterstitialAd _interstitialAd;
	Coroutine _interstitialTimeoutCoroutine;
	/// <summary>
	/// Holds one InterstitialAd per unit ID, reused across shows until a timeout removes it.
	/// </summary>
	CachedInterstitials _cachedInterstitials;

	RewardBasedVideoAd _rewardedAd;
	Coroutine _rewardedTimeoutCoroutine;
	/// <summary>
	/// _isRewardedLoading is set only by a load that ShowRewarded starts, _isRewardedPreloading
	/// only by PreloadRewarded; _isRewardedLoaded means a preload finished with no show waiting, so
	/// the next ShowRewarded can show at once.
	/// </summary>
	bool _isRewardedLoading;
	bool _isRewardedPreloading;
	bool _isRewardedLoaded;
	/// <summary>
	/// Track which handler sets are subscribed on _rewardedAd so they are not added twice; the
	/// reward flag is never reset, so OnAdRewarded is hooked only once for the whole lifetime.
	/// </summary>
	bool _rewardedEventsAdded;
	bool _rewardedBonusEventAdded;
	bool _rewardedPreloadingEventsAdded;
	/// <summary>
	/// Set when ShowRewarded arrives during a preload, so the preload handlers show or fail the ad
	/// for that request.
	/// </summary>
	bool _displayAdAfterPreloading;

	Action _onInterstitialFinished;
	Action _onInterstitialFailed;
	Action _onInterstitialOpened;

	Action _onRewardedComplete;
	Action _onRewardedClosed;
	Action _onRewardedFailed;
	Action _onRewardedLoaded;
	Action _onRewardedOpened;

	/// <summary>
	/// Also starts a load when the cached ad is not ready, even while another ad is displayed, so
	/// polling this method fills the cache and a later call can return true.
	/// </summary>
	public bool IsInterstitialAvailable(string adUnitID)
	{
		InterstitialAd ad = GetInterstitial(adUnitID);
		if (!ad.IsLoaded())
		{
			LoadInterstitial(ad);
		}

		if (_adDisplayed)
		{
			return false;
		}

		return ad.IsLoaded();
	}

	/// <summary>
	/// Created in Awake so the cache exists before other objects' Start methods can request ads.
	/// </summary>
	public void Awake()
	{
		_cachedInterstitials = new CachedInterstitials();
	}

	/// <summary>
	/// Callbacks are stored before the remaining checks so that the failure path below can still report back
	/// through onFailed.
	/// </summary>
	public void ShowInterstitial(string adUnitID, Action onFinished, Action onFailed, Action onOpened)
	{
		if (_adDisplayed)
		{
			DDebug.LogWarning("Interstitial ads cant be displayed now. Another ad is currently displayed", LogTags.adverts);
			if (onFailed != null)
			{
				Loom.QueueOnMainThread(onFailed);
			}
			return;
		}

		_onInterstitialFinished = onFinished;
		_onInterstitialFailed = onFailed;
		_onInterstitialOpened = onOpened;

		_interstitialAd = GetInterstitial(adUnitID);

		// An unloaded ad fails through the normal failure handler, which queues onFailed and
		// requests a reload; _adDisplayed is never set, so nothing blocks later shows.
		if (!_interstitialAd.IsLoaded())
		{
			ShowInterstitialFailed("Failed to show interstitial as its not loaded yet", _interstitialAd);
			LoadInterstitial(adUnitID);
			return;
		}

		// Set before Show so overlapping calls are refused while this ad is opening.
		_adDisplayed = true;

		// Handlers are attached once per cached ad; removing the ad on timeout drops its flag, and
		// the new instance made by GetInterstitial gets fresh handlers.
		if (!_cachedInterstitials.AreEventsAttachedFor(adUnitID))
		{
			_interstitialAd.OnAdOpening += OnInterstitialOpened;
			_interstitialAd.OnAdClosed += OnInterstitialClosed;
			_interstitialAd.OnAdFailedToLoad += OnInterstitialFailed;
			_interstitialAd.OnAdLoaded += OnInterstitialLoaded;
			_cachedInterstitials.SetEventsAttached(adUnitID, true);
		}

		// StartCoroutine is a Unity API, so the timeout is started through the main-thread queue;
		// any earlier timeout is stopped first so only one runs.
		Loom.QueueOnMainThread(() =>
		{
			KillInterstitialTimeout();
			_interstitialTimeoutCoroutine = StartCoroutine(InterstitialTimeout());
		});

		_interstitialAd.Show();
	}

	/// <summary>
	/// Stops any pending timeout and clears the handle; calling it with no timeout running does
	/// nothing else.
	/// </summary>
	private void KillInterstitialTimeout()
	{
		if (_interstitialTimeoutCoroutine != null)
		{
			StopCoroutine(_interstitialTimeoutCoroutine);
		}
		_interstitialTimeoutCoroutine = null;
	}

	/// <summary>
	/// Runs only if the opening event never stopped it: reports the failure, resetting callbacks
	/// and the display flag, then unhooks and destroys the ad so the next GetInterstitial for that
	/// unit builds a new one.
	/// </summary>
	private IEnumerator InterstitialTimeout()
	{
		yield return new WaitForSeconds(INTERSTITIAL_TIMEOUT);
		
		ShowInterstitialFailed("Interstitial ad killed after timeout", _interstitialAd);

		if (_interstitialAd != null)
		{
			NullInterstitial();
		}

		KillInterstitialTimeout();
	}

	/// <summary>
	/// Acts only on the ad currently being shown: unsubscribes this class's handlers, destroys it
	/// through CachedInterstitials.Remove and drops the reference.
	/// </summary>
	private void NullInterstitial()
	{
		if (_interstitialAd != null)
		{
			 _interstitialAd.OnAdOpening -= OnInterstitialOpened;
			 _interstitialAd.OnAdClosed -= OnInterstitialClosed;
			 _interstitialAd.OnAdFailedToLoad -= OnInterstitialFailed;
			 _interstitialAd.OnAdLoaded -= OnInterstitialLoaded;

			_cachedInterstitials.Remove(_interstitialAd);
			_interstitialAd = null;
		}
	}

	private void OnInterstitialLoaded(object sender, EventArgs args)
    {
    }
    
    /// <summary>
    /// Creates ads without loading them; callers load through LoadInterstitial, so each unit ID
    /// maps to a single InterstitialAd until a timeout removes it.
    /// </summary>
    private InterstitialAd GetInterstitial(string adUnitID)
	{
		InterstitialAd ad;

		if (_cachedInterstitials.Contain(adUnitID))
		{
			ad = _cachedInterstitials.Get(adUnitID);
		}
		else
		{
			ad = new InterstitialAd(adUnitID);
			_cachedInterstitials.Add(adUnitID, ad);
		}

		return ad;
	}

	private InterstitialAd LoadInterstitial(string adUnitID)
	{
		InterstitialAd interstitial = GetInterstitial(adUnitID);
		return LoadInterstitial(interstitial);
	}

	/// <summary>
	/// Each call sends a new, empty AdRequest for the given ad and returns that same ad.
	/// </summary>
	private InterstitialAd LoadInterstitial(InterstitialAd interstitial)
	{
		AdRequest request = new AdRequest.Builder().Build();
		interstitial.LoadAd(request);

		return interstitial;
	}

	/// <summary>
	/// Builds a failure event locally so failures found here take the same path as SDK failures:
	/// callback, state reset and reload.
	/// </summary>
	private void ShowInterstitialFailed(string reason, InterstitialAd interstitial)
	{
		AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs();
		args.Message = reason;

		OnInterstitialFailed(interstitial, args);
	}

	/// <summary>
	/// May run on an SDK thread, so user callbacks are queued to the main thread; with no callback
	/// the state is reset at once, but only when the failed ad is the one being shown, since a
	/// reload failing in the background must not clear the display flag that rewarded ads share.
	/// </summary>
	private void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs args)
	{
		String message = (args != null) ? "Interstitial failed because:\n" + args.Message : "Rewarded failed but no AdFailedToLoadEventArgs object supplied";
		DDebug.LogWarning(message, LogTags.adverts);

		if (_onInterstitialFailed != null)
		{
			Loom.QueueOnMainThread(InterstitialFailedMainThread);
		}
		else if (sender == _interstitialAd)
		{
			ClearInterstitial();
		}

		// Requests a new load for the ad that failed so a later show can find it ready.
		if (sender != null)
		{
			LoadInterstitial(sender as InterstitialAd);
		}
	}

	/// <summary>
	/// Invokes the caller's failure callback before resetting, so _adDisplayed stays true until
	/// that callback has run.
	/// </summary>
	private void InterstitialFailedMainThread()
	{
		if (_onInterstitialFailed != null)
		{
			_onInterstitialFailed();
		}

		ClearInterstitial();
	}

	/// <summary>
	/// A closed ad has been used up, so besides finishing the show it is reloaded for the next
	/// request; with no callback the state is cleared at once without checking the sender.
	/// </summary>
	private void OnInterstitialClosed(object sender, EventArgs args)
	{
		if (_onInterstitialFinished != null)
		{
			Loom.QueueOnMainThread(InterstitialClosedMainThread);
		}
		else
		{
			ClearInterstitial();
		}

		if (sender != null)
		{
			LoadInterstitial(sender as InterstitialAd);
		}
	}

	private void InterstitialClosedMainThread()
	{
		if (_onInterstitialFinished != null)
		{
			_onInterstitialFinished();
		}

		ClearInterstitial();
	}

	/// <summary>
	/// Stopping the timeout when the ad opens is what keeps a displayed interstitial from being
	/// failed after 4 seconds.
	/// </summary>
	private void OnInterstitialOpened(object sender, EventArgs args)
	{
		Loom.QueueOnMainThread(InterstitialOpenedMainThread);
	}

	private void InterstitialOpenedMainThread()
	{
		KillInterstitialTimeout();

		if (_onInterstitialOpened != null)
		{
			_onInterstitialOpened();
		}
	}

	/// <summary>
	/// Drops the callbacks and the current reference without destroying the ad, which stays cached
	/// for reuse; clearing _adDisplayed lets either ad kind be shown again.
	/// </summary>
	private void ClearInterstitial()
	{
		_onInterstitialFinished = null;
		_onInterstitialFailed = null;
		_onInterstitialOpened = null;

		_interstitialAd = null;
		_adDisplayed = false;
	}

	/// <summary>
	/// After the checks there are three paths: join a running preload, show an already preloaded
	/// ad, or start a fresh load guarded by the 30-second timeout; on success each shows the ad
	/// through OnRewardedLoaded.
	/// </summary>
	public void ShowRewarded(Action onComplete, Action onClosed, Action onFailed, Action onLoaded, Action onOpened = null)
	{
		if (_adDisplayed)
		{
			DDebug.Log("==== Show rewarded ad already displayed", LogTags.defaultTag);
			Evt<string>.Dispatch("GameAnalitycs.RewardedFailed", "Rewarded ads cant be displayed now. Another ad is currently displayed");
			if (onFailed != null)
			{
				Loom.QueueOnMainThread(onFailed);
			}
			return;
		}

		// ClearRewarded leaves onComplete and onClosed in place; they are nulled only after they
		// run, so each call replaces them here.
		_onRewardedComplete = onComplete;
		_onRewardedClosed = onClosed;
		_onRewardedFailed = onFailed;
		_onRewardedOpened = onOpened;
		_onRewardedLoaded = onLoaded;
		
		// Takes the SDK's rewarded instance again after NullRewarded released it on close, failure
		// or timeout.
		if (_rewardedAd == null)
		{
			_rewardedAd = RewardBasedVideoAd.Instance;
		}
		
		// NullRewarded removes these handlers except OnAdRewarded, which has its own never-reset
		// flag so repeated subscriptions cannot deliver the reward callback more than once.
		if (!_rewardedEventsAdded)
		{
			_rewardedAd.OnAdLoaded += OnRewardedLoaded;
			_rewardedAd.OnAdFailedToLoad += OnRewardedFailed;
			_rewardedAd.OnAdStarted += OnRewardedOpened;
			_rewardedAd.OnAdClosed += OnRewardedClosed;
			_rewardedAd.OnAdLeavingApplication += OnRewardedClicked;
			
			if (!_rewardedBonusEventAdded)
			{
				_rewardedAd.OnAdRewarded += OnRewardedFinished;
				_rewardedBonusEventAdded = true;
			}
			
			_rewardedEventsAdded = true;
		}
		DDebug.Log("==== Show rewarded", LogTags.defaultTag);

		// The no-internet check comes before _adDisplayed is set; the failure path queues
		// onFailed, resets state and unhooks the ad.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			DDebug.Log("==== show rewarded no internet", LogTags.defaultTag);
			ShowRewardedFailed("No internet connection", _rewardedAd);
			return;
		}

		_adDisplayed = true;

		// No second load is issued during a preload; OnRewardedPreloadingFinished shows the ad
		// when it completes, and the preload's timeout still covers the wait.
		if (_isRewardedPreloading)
		{
			DDebug.Log("==== show rewarded ad already prelaoding", LogTags.defaultTag);
			_displayAdAfterPreloading = true;
			return;
		}

		// A null sender makes OnRewardedLoaded show the ready ad without sending the loaded
		// analytics event again, since the preload already sent it.
		if (_isRewardedLoaded)
		{
			DDebug.Log("==== show rewarded ad already loaded " + _rewardedAd, LogTags.defaultTag);
			OnRewardedLoaded(null, null);
			return;
		}

		// Marks this load as started by a show and starts its timeout on the main thread.
		_isRewardedLoading = true;
		Loom.QueueOnMainThread(() =>
		{
			KillRewardedTimeout();
			_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
		});

		DDebug.Log("==== show rewarded loading started", LogTags.defaultTag);

		AdRequest request = new AdRequest.Builder().Build();	
		_rewardedAd.LoadAd(request, UnitID.FOR_ENERGY);

		Evt.Dispatch("GameAnalitycs.RewardedRequest");
	}

	/// <summary>
	/// Returns early while any load runs, an ad is already waiting, an ad is being displayed, or
	/// the network is unreachable; only the preloading handlers are attached to the new instance.
	/// </summary>
	public void PreloadRewarded()
	{
		if (_isRewardedLoading || _isRewardedPreloading || _isRewardedLoaded)
		{
			return;
		}

		if (_adDisplayed || (Application.internetReachability == NetworkReachability.NotReachable))
		{
			return;
		}

		// Releases any previous instance and resets _rewardedEventsAdded, so a ShowRewarded made
		// during the preload attaches its own handlers again.
		NullRewarded();

		_rewardedAd = RewardBasedVideoAd.Instance;
		
		if (!_rewardedPreloadingEventsAdded)
		{
			_rewardedAd.OnAdLoaded += OnRewardedPreloadingFinished;
			_rewardedAd.OnAdFailedToLoad += OnRewardedPreloadingFailed;
			_rewardedPreloadingEventsAdded = true;
		}

		_isRewardedPreloading = true;
		Loom.QueueOnMainThread(() =>
		{
			KillRewardedTimeout();
			_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
		});

		AdRequest request = new AdRequest.Builder().Build();
		_rewardedAd.LoadAd(request, UnitID.FOR_ENERGY);

		Evt.Dispatch("GameAnalitycs.RewardedRequest");
	}

	/// <summary>
	/// Cancels a pending load or preload by running the closed path directly instead of queuing it
	/// (onClosed if set, then state reset), then releasing the ad and stopping the timeout.
	/// </summary>
	public void KillRewardedLoading()
	{
		if (_isRewardedLoading || _isRewardedPreloading)
		{
			if (_rewardedAd != null)
			{
				RewardClosedMainThread();
				NullRewarded();
			}

			_isRewardedLoading = _isRewardedPreloading = false;
			KillRewardedTimeout();
		}
	}

	private void KillRewardedTimeout()
	{
		if (_rewardedTimeoutCoroutine != null)
		{
			StopCoroutine(_rewardedTimeoutCoroutine);
		}
		_rewardedTimeoutCoroutine = null;
	}

	/// <summary>
	/// After 30 seconds with no load or failure event, fails the request (callback, analytics,
	/// reset), releases the ad and cancels any show waiting on a preload.
	/// </summary>
	private IEnumerator RewardedTimeout()
	{
		yield return new WaitForSeconds(REWARDED_TIMEOUT);
		
		ShowRewardedFailed("Rewarded ad loading killed after timeout", _rewardedAd);

		if (_rewardedAd != null)
		{
			NullRewarded();
		}

		_isRewardedLoading = _isRewardedPreloading = false;
		_displayAdAfterPreloading = false;

		KillRewardedTimeout();
	}

	/// <summary>
	/// Removes the show and preload handlers but not OnAdRewarded, and releases the reference
	/// without destroying the SDK instance; a pending show-after-preload is cancelled too.
	/// </summary>
	private void NullRewarded()
	{
		if (_rewardedAd != null)
		{
			if (_rewardedEventsAdded)
			{
				_rewardedAd.OnAdLoaded -= OnRewardedLoaded;
				_rewardedAd.OnAdFailedToLoad -= OnRewardedFailed;
				_rewardedAd.OnAdStarted -= OnRewardedOpened;
				_rewardedAd.OnAdClosed -= OnRewardedClosed;
				_rewardedAd.OnAdLeavingApplication -= OnRewardedClicked;
				_rewardedEventsAdded = false;
			}

			RemovePreloadingEvents();

			_rewardedAd = null;
		}

		_displayAdAfterPreloading = false;
	}

	/// <summary>
	/// Reached from a real load event, from a preload a show was waiting on, or from ShowRewarded
	/// with null sender for a preloaded ad; _isRewardedLoaded is cleared because this show uses up
	/// the ready ad.
	/// </summary>
	private void OnRewardedLoaded(object sender, EventArgs args)
	{
		_isRewardedLoading = _isRewardedPreloading = false;
		DDebug.Log("==== rewarded loaded " + _rewardedAd, LogTags.defaultTag);

		if (_rewardedAd != null)
		{
			if (sender != null)
			{
				Evt.Dispatch("GameAnalitycs.RewardedLoaded");
			}

			if (_onRewardedLoaded != null)
			{
				Loom.QueueOnMainThread(_onRewardedLoaded);
			}
			_isRewardedLoaded = false;

			_rewardedAd.Show();
		}
		else
		{
			// The ad was released by a timeout or cancel before loading finished, so the load
			// becomes a failure.
			ShowRewardedFailed("Rewarded ad nulled before loaded", _rewardedAd);
		}
	}
	
	private void OnRewardedClicked(object sender, EventArgs args)
	{
		Evt.Dispatch("GameAnalitycs.RewardedClicked");
	}

	/// <summary>
	/// With a show waiting, forwards to OnRewardedLoaded; otherwise marks the ad ready for the next
	/// ShowRewarded and detaches the preload handlers.
	/// </summary>
	private void OnRewardedPreloadingFinished(object sender, EventArgs args)
	{
		DDebug.Log("==== rewarded preloading finished", LogTags.defaultTag);

		if (_displayAdAfterPreloading)
		{
			DDebug.Log("==== play after preloading", LogTags.defaultTag);

			_displayAdAfterPreloading = false;
			OnRewardedLoaded(sender, args);
		} 
		else
		{
			Evt.Dispatch("GameAnalitycs.RewardedLoaded");
			_isRewardedPreloading = false;
			_isRewardedLoaded = true;
			RemovePreloadingEvents();
		}

		// Handlers may run on an SDK thread, so the coroutine is stopped through the main-thread
		// queue.
		Loom.QueueOnMainThread(KillRewardedTimeout);
	}

	private void ShowRewardedFailed(string reason, RewardBasedVideoAd rewarded)
	{
		AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs();
		args.Message = reason;

		OnRewardedFailed(rewarded, args);
	}

	/// <summary>
	/// Resets every load flag and the timeout, then queues the failure callback (state cleared
	/// after it runs) or clears at once; the ad is released immediately in both cases.
	/// </summary>
	private void OnRewardedFailed(object sender, AdFailedToLoadEventArgs args)
	{
		Evt<string>.Dispatch("GameAnalitycs.RewardedFailed", args.Message);

		String message = (args != null) ? "Rewarded failed because:\n" + args.Message : "Rewarded failed but no AdFailedToLoadEventArgs object supplied";
		DDebug.LogWarning(message, LogTags.adverts);

		_isRewardedLoading = _isRewardedPreloading = false;
		_isRewardedLoaded = false;
		Loom.QueueOnMainThread(KillRewardedTimeout);

		if (_onRewardedFailed != null)
		{
			Loom.QueueOnMainThread(RewardedFailedMainThread);
		}
		else
		{
			ClearRewarded();
		}

		NullRewarded();
	}

	private void RewardedFailedMainThread()
	{
		if (_onRewardedFailed != null)
		{
			_onRewardedFailed();
		}
		
		ClearRewarded();
	}

	/// <summary>
	/// A waiting show turns this into a full failure with its callback; otherwise the failure is
	/// only recorded, and _adDisplayed is left alone because nothing was being shown.
	/// </summary>
	private void OnRewardedPreloadingFailed(object sender, AdFailedToLoadEventArgs args)
	{
		if (_displayAdAfterPreloading)
		{
			OnRewardedFailed(sender, args);
			_displayAdAfterPreloading = false;
		} 
		else
		{
			Evt<string>.Dispatch("GameAnalitycs.RewardedFailed", args.Message);
			_isRewardedPreloading = false;
			_isRewardedLoaded = false;
			RemovePreloadingEvents();
		}

		Loom.QueueOnMainThread(KillRewardedTimeout);
	}

	/// <summary>
	/// Playback has started, so the timeout is stopped and the ready flag cleared.
	/// </summary>
	private void OnRewardedOpened(object sender, System.EventArgs e)
	{
		_isRewardedLoaded = false;
	    Evt.Dispatch("GameAnalitycs.RewardedDisplayed");

		Loom.QueueOnMainThread(RewardedOpenedMainThread);
	}

	private void RewardedOpenedMainThread()
	{
		KillRewardedTimeout();

		if (_onRewardedOpened != null)
		{
			_onRewardedOpened();
		}
	}

	/// <summary>
	/// Queues onComplete; ClearRewarded then resets the other callbacks and _adDisplayed, while
	/// onClosed is kept for the close event.
	/// </summary>
	private void OnRewardedFinished(object sender, Reward e)
	{
		Evt.Dispatch("GameAnalitycs.RewardedBonus");
		_isRewardedLoaded = false;

		if (_onRewardedComplete != null)
		{
			Loom.QueueOnMainThread(RewardedCompleteMainThread);
		}
		else
		{
			ClearRewarded();
		}

		// Preloads the next rewarded ad after a reward that arrives once the ad has closed, so the
		// following request can be shown without waiting for a load; while the ad is open, the
		// close handler preloads instead.
		if (_rewardedAd == null)
		{
			Loom.QueueOnMainThread(PreloadRewarded);
		}
	}

	/// <summary>
	/// Nulled after running so a second queued reward call for the same show does not pay out
	/// twice.
	/// </summary>
	private void RewardedCompleteMainThread()
	{
		if (_onRewardedComplete != null)
		{
			_onRewardedComplete();
			_onRewardedComplete = null;
		}

		ClearRewarded();
	}

	/// <summary>
	/// Ends the show: queues onClosed or clears at once, releases the instance, then queues a
	/// preload so the next request can use a ready ad.
	/// </summary>
	private void OnRewardedClosed(object sender, System.EventArgs e)
	{
		_isRewardedLoaded = false;
		DDebug.Log("==== rewarded closed", LogTags.defaultTag);

		if (_onRewardedClosed != null)
		{
			Loom.QueueOnMainThread(RewardClosedMainThread);
		}
		else
		{
			ClearRewarded();
		}

		NullRewarded();
		Loom.QueueOnMainThread(PreloadRewarded);
	}

	private void RewardClosedMainThread()
	{
		if (_onRewardedClosed != null)
		{
			_onRewardedClosed();
			_onRewardedClosed = null;
		}

		ClearRewarded();
	}

	/// <summary>
	/// Leaves onComplete and onClosed set so a reward or close event arriving after this still
	/// reaches them.
	/// </summary>
	private void ClearRewarded()
	{
		_onRewardedFailed = null;
		_onRewardedOpened = null;
		_onRewardedLoaded = null;
		_adDisplayed = false;
	}

	/// <summary>
	/// Guarded by the flag so handlers are removed only once per subscription.
	/// </summary>
	private void RemovePreloadingEvents()
	{
		if (_rewardedAd != null && _rewardedPreloadingEventsAdded)
		{
            _rewardedAd.OnAdLoaded -= OnRewardedPreloadingFinished;
            _rewardedAd.OnAdFailedToLoad -= OnRewardedPreloadingFailed;
            _rewardedPreloadingEventsAdded = false;
		}
	}

	/// <summary>
	/// Three parallel lists share one index: unit ID, ad, and whether this class's handlers are
	/// attached. Add does not check for duplicates, so GetInterstitial calls Contain first; lookups
	/// are linear, and an unknown ID gives null or false.
	/// </summary>
	internal class CachedInterstitials
	{
		List<InterstitialAd> _interstitials;
		List<string> _ids;
		List<bool> _areEventsAttached;

		public CachedInterstitials()
		{
			_interstitials = new List<InterstitialAd>();
			_ids = new List<string>();
			_areEventsAttached = new List<bool>();
		}

		public void Add(string id, InterstitialAd interstitial)
		{
			_ids.Add(id);
			_interstitials.Add(interstitial);
			_areEventsAttached.Add(false);
		}

		public bool Contain(string id)
		{
			return _ids.Contains(id);
		}

		public void SetEventsAttached(string id, bool value)
		{
			int index = _ids.IndexOf(id);

			if (index > -1)
			{
				_areEventsAttached[index] = value;
			}
		}

		public InterstitialAd Get(string id)
		{
			int index = _ids.IndexOf(id);

			if (index > -1)
			{
				return _interstitials[index];
			}
			
			return null;
		}

		public bool AreEventsAttachedFor(string id)
		{
			int index = _ids.IndexOf(id);

			if (index > -1)
			{
				return _areEventsAttached[index];
			}

			return false;
		}

		/// <summary>
		/// Destroys the ad and removes the entry at the same index from all three lists so they
		/// stay aligned.
		/// </summary>
		public void Remove(InterstitialAd ad)
		{
			int index = _interstitials.IndexOf(ad);

			if (index > -1)
			{
				_interstitials[index].Destroy();
				_ids.RemoveAt(index);
				_interstitials.RemoveAt(index);
				_areEventsAttached.RemoveAt(index);
			}
		}
	}
}
