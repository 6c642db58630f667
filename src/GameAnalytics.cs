using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using DeltaDNA;
using com.adjust.sdk;
using Firebase.Analytics;
using UnityHelpers;


/// <summary>
/// Singleton component built on MonoSingleton that survives scene loads once Awake has called
/// DontDestroyOnLoad. Its event handlers are private and are reached only through the Evt names
/// registered in Start, so game code reports analytics by dispatching those events. Its public
/// methods cover engagement requests and currency and screen lookups.
/// </summary>
public class GameAnalytics : MonoSingleton<GameAnalytics> {
	/// <summary>
	/// Environment key that Start hands to DDNA.Instance.StartSDK, together with COLLECT_URL and
	/// ENGAGE_URL.
	/// </summary>
	private const string			KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";
	/// <summary>
	/// Collect endpoint passed to StartSDK. Unlike the engage endpoint, nothing in this class
	/// switches it.
	/// </summary>
	private const string			COLLECT_URL = "https://collect4445gncby.deltadna.net/collect/api";
	/// <summary>
	/// SwitchEngageURLs alternates between this endpoint and the production one. IsEngageURLDebug
	/// compares the URL stored in PlayerPrefs with this value, accepting it with either an https or
	/// an http scheme.
	/// </summary>
	private const string			ENGAGE_DEBUG_URL = "https://www.deltadna.net/qa/simulated-engage";
	private const string			ENGAGE_PRODUCTION_URL = "https://engage4445gncby.deltadna.net";
	/// <summary>
	/// Engage endpoint that Start gives to StartSDK. Awake overwrites it with the production URL
	/// before Start runs, and SwitchEngageURLs reassigns it later, but StartSDK receives its value
	/// only once, in Start.
	/// </summary>
	private static string			ENGAGE_URL = "https://www.deltadna.net/qa/engage";
	// currency names
	public const string				CURRENCY_NAME = "CURRENCY";
	/// <summary>
	/// These names go to DeltaDNA as virtual currency names. IsCurrencyTypeSoft counts only an
	/// exact match with the soft name as soft, and GetCurrencyType counts only an exact match with
	/// the hard name as premium. CURRENCY_NAME is used as the reward name when a reward mixes both
	/// currencies.
	/// </summary>
	public const string				SOFT_CURRENCY_NAME = "GOLD";
	public const string				HARD_CURRENCY_NAME = "EAGLES";
	// currency types
	private const string			CURRENCY_TYPE_GRIND = "GRIND";
	private const string			CURRENCY_TYPE_PREMIUM = "PREMIUM";
	// transaction types
	private const string			TRANSACTION_TYPE_PURCHASE = "PURCHASE";
	//events
	public enum ActionResult 
	{
		/// <summary>
		/// ActionResult2String turns each value into an upper-case string before it reaches
		/// DeltaDNA or Google Analytics. A new value therefore also needs a case there, or it is
		/// sent as the fallback text.
		/// </summary>
		success,
		failed,
		canceled,
		notTaken,
		later
	}
	public const string				PRECISE_VERSION = "";
	/// <summary>
	/// Dispatched with no arguments as the very last step of Start, after the registrations and
	/// after _started is set, so a listener can treat it as the signal that analytics is live.
	/// </summary>
	public const string				EVT_STARTED = "GameAnalytics.started"; 					// Sender - nil, Parameter - nil
	public const string				EVT_POPUP_CLOSED = "GameAnalytics.PopupClosed"; 						// Parameter - popup name
	/// <summary>
	/// Popup and screen names feed _popupsStack and _screensHistory. OnNewScreen, OnNewPopup and
	/// OnPopupClosed maintain those lists and tell Appsee which view is current.
	/// </summary>
	public const string				EVT_NEW_POPUP = "GameAnalytics.NewPopup"; 						// Sender - nil, Parameter - popup name
	public const string				EVT_NEW_SCREEN = "GameAnalytics.NewScreenShowed"; 				// Sender - nil, Parameter - scene name
	public const string				EVT_APP_LOADING = "GameAnalytics.ApplicationLoading"; 			// Sender - nil, Parameter - stage name
	public const string				EVT_SHORT_ON_RAM = "GameAnalytics.ShortOnRAM"; 			// Sender - nil
	public const string				EVT_BUNDLE = "GameAnalytics.Bundle";					// Sender - nil, Parameters - bundle event, string message
	public const string				EVT_MISSION_FAILED = "GameAnalytics.MissionFailed";
	public const string				EVT_MISSION_STARTED = "GameAnalytics.MissionStarted";
	public const string				EVT_MISSION_SELECTED = "GameAnalytics.MissionSelected";
	public const string				EVT_MISSION_COMPLETED = "GameAnalytics.MissionCompleted";
	public const string				EVT_MISSION_ABANDONED = "GameAnalytics.MissionAbandoned";
	public const string				EVT_LEVEL_UP = "GameAnalytics.LevelUp"; 						// Sender - userRank and hardCurrencyBonus, Parameter - nil
	public const string				EVT_ENERGY_BOUGHT = "GameAnalytics.EnergyBought";				// Sender - isCurrencySoft, price and energyAmount, Parameter - nil
	public const string				EVT_SHOOTING_RANGE_TRIALS_BOUGHT = "GameAnalytics.ShoootingRangeTrialsBought";
	public const string				EVT_CURRENCY_BONUS = "GameAnalytics.CurrencyBonusCollected"; 	// Sender - isCurrencySoft and currencyBonus, Parameter - nil
	public const string				EVT_SETTINGD_CHANGE = "GameAnalytics.GameSettingsChange"; 		// Sender - settingName and ACTION, Parameter - nil
	public const string				EVT_RATE_RESULT = "GameAnalytics.RateActionResult"; 				// Sender - ActionResult, Parameter - nil
	public const string				EVT_CURRENCY_PROMO_TERMINATED = "GameAnalytics.CurrencyPromoTerminated";	// Sender - nill, Parameter - nil
	public const string				EVT_CURRENCY_PROMO_RESULT = "GameAnalytics.CurrencyPromoResult"; // Sender - ActionResult, Parameter - nil
	public const string				EVT_SPECIAL_PROMO_RESULT = "GameAnalytics.SpecialPromoResult"; 	// Sender - ActionResult, Parameter - nil
	public const string				EVT_ADJUST_RESPONSE = "GameAnalytics.AdjustResponse"; // Sender - AdjustAttribution, Parameter - nil
	public const string				EVT_NOTIFICATION_OPENED = "GameAnalytics.NotificationOpened"; // Sender - notificationID, notificationLaunch, notificationName, Parameter - nil
	public const string				EVT_SHORT_ON_CURRENCY = "GameAnalytics.ShortOnCurrency";
	public const string				EVT_INSTANT_UPGRADE_DELIVERY = "GameAnalytics.InstantUpgradeDelivery"; // Sender - isCurrencySoft, price, Parameter - nil;
	public const string				EVT_GENUINE = "GameAnalytics.Genuine";
	public const string				EVT_MISSION_PROGRESS = "GameAnalytics.MissionProgress";
	public const string				EVT_BONUS = "GameAnalytics.Bonus";
	public const string				EVT_CRATE_BOUGHT = "GameAnalytics.CrateBought";
	public const string				EVT_FACEBOOK_SHARE = "GameAnalytics.FacebookShare";
	public const string				EVT_PLAYER_STATS = "GameAnalytics.PlayerStats";
	public const string				EVT_DAILY_TASK_COMPLETED = "GameAnalytics.DailyTaskCompleted";
	public const string				EVT_DAILY_TASK_REWARD_CLAIMED = "GameAnalytics.DailyTaskRewardClaimed";
	public const string				EVT_ACHIEVEMENT_REWARD_CLAIMED = "GameAnalytics.AchievementRewardClaimed";
	public const string				EVT_TRADABLE_GOODS_BOUGHT = "GameAnalytics.TradableGoodsBought";
	public const string				EVT_FACEBOOK_CONNECT = "GameAnalytics.FacebookConnect";
	public const string				EVT_SOCIAL_ACTIVITY = "GameAnalytics.SocialActivity";
	public const string				EVT_INVITES_SENT = "GameAnalytics.InvitesSent";
	public const string				EVT_FACEBOOK_LINK_ERROR = "GameAnalytics.FacebookLinkError";
	/// <summary>
	/// The rewarded-ad events only reach the debug log and a Fabric Answers custom event. None of
	/// them is recorded in DeltaDNA.
	/// </summary>
	public const string				EVT_REWARDED_USER_REQUESTED = "GameAnalitycs.RewardedUserRequested"; // Sender - nil, Parameter - nil
	public const string				EVT_REWARDED_REQUEST = "GameAnalitycs.RewardedRequest"; // Sender - nil, Parameter - nil
	public const string				EVT_REWARDED_DISPLAYED = "GameAnalitycs.RewardedDisplayed"; // Sender - nil, Parameter - nil
	public const string				EVT_REWARDED_FAILED = "GameAnalitycs.RewardedFailed"; // Parameter - message
	public const string				EVT_REWARDED_LOADED = "GameAnalitycs.RewardedLoaded"; // Sender - nil, Parameter - nil
	public const string				EVT_REWARDED_BONUS = "GameAnalitycs.RewardedBonus";
	public const string				EVT_REWARDED_CLICKED = "GameAnalitycs.RewardedClicked";
	
	public const string				DP_MISSION_FAILED = "missionFailedDP";
	public const string				DP_MISSION_FAILED_AD = "missionFailedAdDP";
	public const string				DP_MISSION_COMPLETED = "missionCompletedDP";
	public const string				DP_MISSION_COMPLETED_AD = "missionCompletedAdDP";
	public const string				DP_CONFIG = "configDP";
	public const string				DP_CONFIG_TEST = "testConfigDP";
	public const string				DP_SHORT_ON_CURRENCY = "shortOnCurrencyDP";
	public const string 			DP_MAIN_SCREEN = "mainScreenDP";
	public const string				DP_MAIN_SCREEN_AD = "mainScreenAdDP";
	public const string				DP_MISSION_MAP = "missionMapDP";
	public const string				DP_MISSION_MAP_AD = "missionMapAdDP";
	public const string				DP_WEAPON_PROMO = "weaponPromoDP";
	
	
	private bool					_started; //Set once the analytics SDK is started; application state events are logged only after that
	/// <summary>
	/// Names of open popups in the order they were opened. OnNewPopup appends a name and
	/// OnPopupClosed removes the first entry with that name. The last entry is what Appsee is told
	/// is on screen after a close.
	/// </summary>
	private List<string>			_popupsStack;
	/// <summary>
	/// Every screen and map node name reported in this session, oldest first. Entries are appended
	/// and never removed here. GetCurrScreen reads the last entry and GetPrevScreen the one before
	/// it.
	/// </summary>
	private List<string>			_screensHistory;
	/// <summary>
	/// Holds "?" until Awake fills it from CurrentBundleVersion. It is then sent as clientVersion
	/// with most events and is used as the Google Analytics label whenever a caller passes no
	/// label.
	/// </summary>
	private string					_clientVersion = "?";
	/// <summary>
	/// Name of the latest screen, map node or popup. LogScreenToFirebase reads it when the queued
	/// call runs, not when it was queued.
	/// </summary>
	private string					_currScreen = String.Empty;
	private	GoogleAnalyticsV4		_googleAnalytics;
	/// <summary>
	/// Lazily caches GoogleAnalyticsV4.instance. While that instance is still null, each access
	/// looks it up again and returns null, which is why callers check the result before using it.
	/// </summary>
	private	GoogleAnalyticsV4		googleAnalytics {
		get {
			if (_googleAnalytics == null) {
				_googleAnalytics = GoogleAnalyticsV4.instance;
			}
			return _googleAnalytics;
		}
	}
	/// <summary>
	/// Becomes true once the DeltaDNA user ID has been handed to Google Analytics. Until then,
	/// OnNewScreen retries on every screen change, in case the analytics instance was not ready
	/// during Start.
	/// </summary>
	private bool					_googleAnalsIDLogged = false;
	private bool					_isPersitentObjectLoaded = false;
	/// <summary>
	/// Searches the scene by name with GameObject.Find until an object called PersistentObject
	/// exists, then caches true and stops searching. The flag never goes back to false.
	/// SetBasicParams uses it so that balances are not read before that object is loaded.
	/// </summary>
	private bool					isPersitentObjectLoaded {
		get {
			if (!_isPersitentObjectLoaded) {
				if (GameObject.Find("PersistentObject") != null) {
					_isPersitentObjectLoaded = true;
					return true;
				} else {
					return false;
				}
	        } else {
	        	return true;
	        }
		}
	}

    /// <summary>
    /// Shared across instances. OnMissionProgress increments it before sending, so the first
    /// checkpoint of a mission is reported as 1, the second as 2, and so on. OnMissionCompleted and
    /// OnMissionFailed set it back to 0, while the start, select and abandon events leave it alone.
    /// </summary>
    private static int	checkpointIndex = 0;

	//==========================================================================
	
	public void OnApplicationPause(bool pause) {
		// Unity calls this with true when the app goes to the background and with false when it
		// returns. Each call is recorded as a "pause" or "resume" application state.
		if (_started) {
			if (pause) {
				LogApplicationState("pause");
			}
			else {
				LogApplicationState("resume");
			}
		}
	}
	
	/// <summary>
	/// Records "quit" through the same path. It is skipped when the SDK has not been started, just
	/// like pause and resume.
	/// </summary>
	public void OnApplicationQuit() {
		if (_started) {
			LogApplicationState("quit");
		}
	}
	
	/// <summary>
	/// Directly calls DDNA.Instance.RequestEngagement. The reason we call it through this class 
	/// is to parse the response into a DeltaEngageParams object.
	/// </summary>
	/// <param name="engagement">Regular DDNA Engagement object.</param>
	/// <param name="onComplete">Callback where arguments are parsed response parameters in DeltaEngageParams object and source engagement.</param>
	/// <param name="onFailed">Callback to handle plugin failure.</param>
	public void RequestEngagement(Engagement engagement, Action<DeltaEngageParams, Engagement> onComplete, Action<Exception> onFailed = null)
	{
		// The success callback gets GetEngageParams(response), parsed with parse left true, so
		// engageAction and the other fields are filled. That argument is null when the response is
		// null or has no "parameters" object, and ProcessEngageResponse treats null as nothing to
		// do. Either callback may be null and is then skipped.
		DDNA.Instance.RequestEngagement(engagement, (Engagement response) =>
		{
			if (onComplete != null)
			{
				onComplete(GetEngageParams(response), response);
			}
		}, (Exception exception) =>
		{
			if (onFailed != null)
			{
				onFailed(exception);
			}
		});
	}

	/// <summary>
	/// Acts on a parsed engagement by choosing one branch on engageAction. Most branches call
	/// onFinish only after PopupLoader has delivered the popup and Show has run, so a caller that
	/// chains several popups waits for each one. Branches that show nothing call onFinish
	/// immediately.
	/// </summary>
	public void ProcessEngageResponse(DeltaEngageParams engageParams, Action onFinish = null)
	{
		if (onFinish == null)
		{
			// Replacing a null callback with an empty one lets every branch below call onFinish
			// without its own null check.
			onFinish = () => {};
		}

		if (engageParams == null)
		{
			onFinish();
			return;
		}

		// A response passes this gate if its campaign is active or its action is GAME_CONFIG.
		// Every action branch below also requires areCached to be false, so a cached response, for
		// example a cached SPECIAL_OFFER, only reaches the final else and calls onFinish.
		if (engageParams.IsCampaignActive || engageParams.engageAction == "GAME_CONFIG") //If show condition is true then implement engagement otherwise end
		{
			// Built from the engagement before any branch is chosen. Where the result is null, the
			// branches fall back to popups without an image.
			ImageMessage imgMessage = ImageMessage.Create(engageParams.engagement);
			
			if (engageParams.engageAction == "SPECIAL_OFFER" && !engageParams.areCached) {
				WeaponItem weapon;
				int promoPercentage = engageParams.promoPercentage;
				// Out-of-range values are clamped to 100. Because GetWeaponForSpecialOffer
				// computes the promo price as Price × percentage / 100, a value of 150 or −5
				// becomes 100, which means the full price.
				if (promoPercentage < 0 || promoPercentage > 100) {
					promoPercentage = 100;
				}
				// A named gear means that exact weapon, but only if it has not been bought yet.
				// Without a name, the weapon is chosen by mode and currency from the candidates
				// the EquipmentManager offers.
				if (!String.IsNullOrEmpty(engageParams.gearName)) {
					weapon = GetWeaponForSpecialOffer(engageParams.gearName);
				} else {
					weapon = GetWeaponForSpecialOffer(promoPercentage, engageParams.currencyName, engageParams.mode);
				}
    			
    			// If no weapon qualifies, EVT_SPECIAL_PROMO_RESULT is dispatched with failed,
    			// which OnSpecialOfferResult records as FAILED. No popup appears.
    			if (weapon != null) {
					// The image variant passes the weapon, the percentage and the duration to
					// ImageMessagePopup. The text variant passes the message heading to
					// SpecialOfferPopup instead.
					if (imgMessage != null) {
						PopupLoader.Instance.GetPopup<ImageMessagePopup>((imagePopup) => {
				    		imagePopup.Show(imgMessage, weapon, promoPercentage, engageParams.duration);
							onFinish();
				    	}); 
					} else {
						PopupLoader.Instance.GetPopup<SpecialOfferPopup>((specialOffers) =>{
    						specialOffers.Show(weapon, promoPercentage, engageParams.messageHead, engageParams.duration, null);
							onFinish();
    					}, null);
					}
    			} else {
    				Evt<ActionResult>.Dispatch(EVT_SPECIAL_PROMO_RESULT, ActionResult.failed);
					onFinish();
    			}
	    	} else if (engageParams.engageAction == "SPECIAL_OFFER_IAP" && !engageParams.areCached) {
	    		// An IAP offer needs a product ID. SetIAPPromo then looks up the product, plus an
	    		// optional base product, and calls onFinish itself on every path.
	    		if (!String.IsNullOrEmpty(engageParams.productID)) {
	    			SetIAPPromo(engageParams, imgMessage, onFinish);
	    		} else {
					onFinish();
	    		}
			} else if (engageParams.engageAction == "CURRENCY_BONUS" && !engageParams.areCached) {
				// A currency bonus needs both a currency name and a positive amount.
				// IsCurrencyTypeSoft decides the popup's currency, so any name other than the soft
				// one is shown as hard currency.
				if (!String.IsNullOrEmpty(engageParams.currencyName) && engageParams.currencyAmount > 0) {
					PopupLoader.Instance.GetPopup<CurrencyBonusPopup>((currencyBonusPopup) => {
						currencyBonusPopup.Show(engageParams.currencyAmount, IsCurrencyTypeSoft(engageParams.currencyName), engageParams.messageHead, engageParams.messageBody);
						onFinish();
    				}, null);
				} else {
					onFinish();
				}
			} else if (engageParams.engageAction == "MESSAGE_POPUP" && !engageParams.areCached) {
				// With an image message the image popup is used. Otherwise DisplayMessagePopup
				// shows a text popup and takes over onFinish, calling it straight away if the
				// heading or body is empty.
				if (imgMessage != null) {
					PopupLoader.Instance.GetPopup<ImageMessagePopup>((imagePopup) => {
			    		imagePopup.Show(imgMessage);
						onFinish();
			    	}); 
				} else {
					DisplayMessagePopup(engageParams.messageHead, engageParams.messageBody, engageParams.confirmBtnLabel, engageParams.messagePopupOnConfirmView, engageParams.cancelBtnLabel, onFinish);
				}
			} else if (engageParams.engageAction == "INFO_POPUP" && !engageParams.areCached && engageParams.engageShowPopup != MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP) {
				PopupLoader.Instance.GetPopup<MenuTutorialPopup>((majorPopup) => {
					majorPopup.Show(engageParams.engageShowPopup);
					onFinish();
				}, null);
			} else if (engageParams.engageAction == "RATE" && !engageParams.areCached) {
				// Each choice the user makes in the rating prompt is turned into an
				// EVT_RATE_RESULT dispatch, which OnGameRateResult records as SUCCESS, CANCELED or
				// LATER.
				UniRate.Instance.OnUserAttemptToRate += delegate {
					Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.success);
				};
				UniRate.Instance.OnUserDeclinedToRate += delegate {
					Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.canceled);
				};
				UniRate.Instance.OnUserWantReminderToRate += delegate {
					Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.later);
				};
				UniRate.Instance.PromptIfNetworkAvailable();
			} else if (engageParams.engageAction == "GAME_CONFIG" && !engageParams.areCached) {
				// The remote config is applied synchronously by SetGameConfig, so onFinish runs
				// only after the new values have been saved.
				SetGameConfig(engageParams);
				onFinish();
			} else {
				onFinish();
			}
		} else {
			onFinish();
		}
	}
	
	/// <summary>
	/// Shows a text popup through MenuTutorialPopup. The heading and message are required; if
	/// either is null or empty, onFinish runs and nothing is shown. An empty confirm label becomes
	/// "OK". The heading and confirm label are upper-cased, while the message, the view name and
	/// the cancel label are passed as they are.
	/// </summary>
	public void DisplayMessagePopup(string header, string message, string confirmBtnLabel = "", string viewToShowOnConfirm = "", string cancelBtnLabel = "", Action onFinish = null) {
		if (onFinish == null) {
			onFinish = () => {};
		}
		if (String.IsNullOrEmpty(header) || String.IsNullOrEmpty(message)) {
			onFinish();
			return;
		}
		if (String.IsNullOrEmpty(confirmBtnLabel)) {
			confirmBtnLabel = "OK";
		}
		PopupLoader.Instance.GetPopup<MenuTutorialPopup>((menuPopup) => {
			menuPopup.Show(
				header.ToUpper(),
				message,
				confirmBtnLabel.ToUpper(),
				viewToShowOnConfirm,
				cancelBtnLabel);
			onFinish();
		}, null);
	}
	
	/// <summary>
	/// Only an exact match with the hard currency name gives PREMIUM. "GOLD", null, or "eagles" in
	/// lower case all give GRIND.
	/// </summary>
	public string GetCurrencyType(string currencyName) {
		if (currencyName == HARD_CURRENCY_NAME) {
			return CURRENCY_TYPE_PREMIUM;
		} else {
			return CURRENCY_TYPE_GRIND;
		}
	}
	
	/// <summary>
	/// Same mapping keyed by a flag: true gives GRIND and false gives PREMIUM.
	/// </summary>
	public string GetCurrencyType(bool isSoft) {
		if (isSoft) {
			return CURRENCY_TYPE_GRIND;
		} else {
			return CURRENCY_TYPE_PREMIUM;
		}
	}

	/// <summary>
	/// Maps the soft flag to the currency name. It is used with GetCurrencyType(bool) so that name
	/// and type always agree.
	/// </summary>
	public string GetCurrencyName(bool isSoft) {
		if (isSoft) {
			return SOFT_CURRENCY_NAME;
		} else {
			return HARD_CURRENCY_NAME;
		}
	}
	
	/// <summary>
	/// Only an exact, case-sensitive match with the soft name returns true. Null, an empty string
	/// and any other name count as hard, which is why GetWeaponForSpecialOffer checks for an empty
	/// name separately.
	/// </summary>
	public static bool IsCurrencyTypeSoft(string currencyName) {
		if (currencyName == SOFT_CURRENCY_NAME) {
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Maps the engagement's popup ID to a MenuTutorialPopup type. "none" and any unrecognised ID
	/// both give NO_POPUP, which keeps the INFO_POPUP branch from showing anything.
	/// </summary>
	public static MenuTutorialPopup.MenuTutorialPopupType GetInfoPopupType(string popupDeltaID) {
		switch (popupDeltaID) {
			case "upgrade":
				return MenuTutorialPopup.MenuTutorialPopupType.upgrade;
			case "useBoostHint":
				return MenuTutorialPopup.MenuTutorialPopupType.useBoostHint;
			case "none":
			default:
				return MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP;
		}
	}
	
	/// <summary>
	/// Returns the second-to-last history entry: with history [Menu, Map, Shop] it returns Map.
	/// With fewer than two entries it returns the fixed text instead of indexing.
	/// </summary>
	public string GetPrevScreen() {
		int histiryCount = _screensHistory.Count;
		if (histiryCount > 1) {
			return _screensHistory[histiryCount - 2];
		} else {
			return "noPrevScreen";
		}
	}

	/// <summary>
	/// Returns the newest history entry, or the fixed text when the history is empty. Popups live
	/// in _popupsStack, so they never appear here.
	/// </summary>
	public string GetCurrScreen() {
		int histiryCount = _screensHistory.Count;
		if (histiryCount > 0) {
			return _screensHistory[histiryCount - 1];
		} else {
			return "noCurrScreen";
		}
	}
	
	#region Private methods
	
	/// <summary>
	/// base.Awake comes first for the singleton setup. The production engage URL is then fixed
	/// before Start passes it to StartSDK, and both lists are created here because Start already
	/// calls OnNewScreen, which appends to _screensHistory.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		GameAnalytics.ENGAGE_URL = ENGAGE_PRODUCTION_URL;
		// Keeps this object, together with its screen history and event registrations, alive
		// across scene loads.
		DontDestroyOnLoad(gameObject);
		// Appending an empty string turns the version value into a string for the DeltaDNA client
		// version and the event parameters.
		_clientVersion = CurrentBundleVersion.version + "";
		_screensHistory = new List<string>();
		_popupsStack = new List<string>();
	}
	
	/// <summary>
	/// The order matters here. Client version and settings go in before StartSDK. StartSDK runs
	/// before UserID is read for Appsee and Google Analytics. The active scene is logged before the
	/// EVT_NEW_SCREEN handler exists. _started and the EVT_STARTED dispatch come last.
	/// </summary>
	private void Start() {
		DDNA.Instance.ClientVersion = _clientVersion;

		// Only SDK errors are logged, and debug mode is off.
		DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);
		DDNA.Instance.Settings.DebugMode = false;
		
		// start and register iOS push notifications
		DDNA.Instance.IosNotifications.OnDidRegisterForPushNotifications += (n) => {
			// The push handlers only write the token or payload to the debug log. They are
			// attached before RegisterForPushNotifications so that the registration result is not
			// missed.
			DDebug.Log("DeltaDNA iOS push notification token : " + n, LogTags.deltaDna);
		};
		
		DDNA.Instance.IosNotifications.OnDidReceivePushNotification += (n) => {
			DDebug.Log("We got a push notification! " + n, LogTags.deltaDna);
		};
		DDNA.Instance.IosNotifications.RegisterForPushNotifications();
		
		DDNA.Instance.StartSDK(KEY, COLLECT_URL, ENGAGE_URL);

		// Appsee gets the same user ID as DeltaDNA, so sessions in both tools can be matched up.
		Appsee.SetUserID(DDNA.Instance.UserID);
		LogAppseeEvent("clientVersion", "versionNr", _clientVersion);
		// This may do nothing if the Google Analytics instance is not ready yet. OnNewScreen tries
		// again until the ID has been set.
		LogGoogleAnalsID();
		
		// The scene that is already open when Start runs would never raise EVT_NEW_SCREEN for this
		// class, so it is logged directly as the first history entry.
		OnNewScreen(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		
		// LOGIC EVENTS
		Evt<bool, int, int>.Register(EVT_ENERGY_BOUGHT, OnEnergyBought);
		// The shooting range type is passed as the fourth argument and becomes part of the
		// transaction name and the breadcrumb.
		Evt<bool, int, int, string>.Register(EVT_SHOOTING_RANGE_TRIALS_BOUGHT, OnShootingRangeTrialsBought);
		// The same event name is registered on two Evt types with different argument types, one
		// carrying a GearItem and the other a WeaponSkin.
		Evt<GearItem, string>.Register("UserBuyItem", OnUserBoughtItem);
		Evt<WeaponSkin, string>.Register("UserBuyItem", OnUserBoughtSkin);
		Evt<TradableGoods, string>.Register(EVT_TRADABLE_GOODS_BOUGHT, OnUserBoughtTradableGoods);
		// Upgrades are reported with the item, a name, the upgrade definition and the level. Only
		// the upgrade's own name and price go into the DeltaDNA transaction.
		Evt<GearItem, string, GearItemUpgrade, int>.Register("UserUpgradeItem", OnUserUpgradedItem);
		Evt<ChallengeMission, string, float, float, float>.Register(EVT_MISSION_FAILED, OnMissionFailed);
		Evt<ChallengeMission>.Register(EVT_MISSION_STARTED, OnMissionStarted);
		Evt<ChallengeMission>.Register(EVT_MISSION_SELECTED, OnMissionSelected);
		Evt<ChallengeMission, float, float, float, float>.Register(EVT_MISSION_COMPLETED, OnMissionCompleted);
		// Leaving a mission through the main menu button is reported as an abandoned mission.
		Evt<ChallengeMission>.Register("ExitToMainMenuClicked", OnMissionAbandoned);
		Evt<string, float>.Register(EVT_LEVEL_UP, OnLevelUp);
		// Successful purchases and restores both go through PurchaseTransaction and differ only in
		// the transaction name. A success also switches interstitials off.
		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnProductPurchaseSuccess);

		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
		Evt<bool, int>.Register(EVT_CURRENCY_BONUS, OnCurrencyBonus);
		Evt<string, string>.Register(EVT_SETTINGD_CHANGE, OnSettingsChanged);
		Evt<ActionResult>.Register(EVT_RATE_RESULT, OnGameRateResult);
		Evt.Register(EVT_CURRENCY_PROMO_TERMINATED, OnCurrencyPromoTerminated);
		Evt<ActionResult>.Register(EVT_CURRENCY_PROMO_RESULT, OnCurrencyPromoResult);
		Evt<ActionResult>.Register(EVT_SPECIAL_PROMO_RESULT, OnSpecialOfferResult);
		Evt<AdjustAttribution>.Register(EVT_ADJUST_RESPONSE, OnAdjustResponse);
		Evt<int, bool, string>.Register(EVT_NOTIFICATION_OPENED, OnNotificationOpened);
		// Activating a bonus in a mission is recorded as powerUpUsed, together with the current
		// mission's name and type.
		Evt<GearItem>.Register("activateBonus", OnPowerUpUsed);
		Evt<bool, int, string>.Register(EVT_SHORT_ON_CURRENCY, OnShortOnCurrency);
		Evt<bool, int>.Register(EVT_INSTANT_UPGRADE_DELIVERY, OnInstantUpgradeDeliveryBought);
		Evt<string>.Register(EVT_GENUINE, OnApplicationGenuine);
		// Failed purchases are recorded only when the message says verification failed. Every
		// other failure is ignored by OnPurchaseFailed.
		Evt<string, string, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		Evt<string>.Register(EVT_MISSION_PROGRESS, OnMissionProgress);
		Evt<string, int, int>.Register(EVT_BONUS, OnBonus);
		Evt<string, int, int, int, WeaponItem>.Register(EVT_CRATE_BOUGHT, OnCrateBought);
		Evt<string, int>.Register(EVT_FACEBOOK_SHARE, OnFacebookShare);
		Evt<string>.Register(EVT_PLAYER_STATS, OnAndroidPlayerStats);
		Evt<string>.Register(EVT_DAILY_TASK_COMPLETED, OnDailyTaskCompleted);
		Evt<string, int, int>.Register(EVT_DAILY_TASK_REWARD_CLAIMED, OnDailyTaskRewardClaimed);
		Evt<string, int, int>.Register(EVT_ACHIEVEMENT_REWARD_CLAIMED, OnAchievementClaimed);
		Evt<string, string>.Register(EVT_FACEBOOK_CONNECT, OnFacebookConnect);
		Evt.Register(EVT_FACEBOOK_LINK_ERROR, OnFacebookLinkError);
		// Firebase sign-in is recorded as a socialConnect event with the platform set to FIREBASE.
		Evt<string>.Register("FirebaseManager_ON_SIGN_IN", OnFirebaseConnect);
		Evt<string, string>.Register(EVT_SOCIAL_ACTIVITY, OnSocialActivity);
		Evt<string>.Register(EVT_INVITES_SENT, OnInvitesSent);
		Evt.Register(EVT_REWARDED_REQUEST, OnRewardedAdRequest);
		Evt.Register(EVT_REWARDED_LOADED, OnRewardedAdLoaded);
		Evt<string>.Register(EVT_REWARDED_FAILED, OnRewardedAdFailedToLoad);
		Evt.Register(EVT_REWARDED_DISPLAYED, OnRewardedAdDisplayed);
		Evt.Register(EVT_REWARDED_BONUS, OnRewardedAdBonus);
		Evt.Register(EVT_REWARDED_CLICKED, OnRewardedAdClicked);
		
		// OTHER GAME EVENTS
		Evt<string>.Register(EVT_APP_LOADING, OnAppLoading);
		// Bundle events carry a BundleEvent value, which is sent as its enum name, plus a
		// free-text message.
		Evt<BundleEvent, string>.Register(EVT_BUNDLE, OnBundle);
		Evt.Register(EVT_SHORT_ON_RAM, OnShortOnRam);
		// A map node shown in the UI counts as a screen in the history. The variant shown after
		// the intro only informs Appsee.
		Evt<string>.Register("UIMapShowNode", OnUIMapShowNodeEvent);
		Evt<string>.Register("UIMapShowNodeAfterIntro", OnUIMapShowNodeAfterIntroEvent);
		Evt<string>.Register(EVT_NEW_SCREEN, OnNewScreen);
		Evt<string>.Register(EVT_NEW_POPUP, OnNewPopup);
		Evt<string>.Register(EVT_POPUP_CLOSED, OnPopupClosed);
		
		// Setting the flag here means pause, resume and quit are only recorded once the SDK has
		// started and every handler is in place.
		_started = true;
		Evt.Dispatch(EVT_STARTED); // inform modules
	}
	
	#endregion
	
	#region Analytics methods

	/// <summary>
	/// The rewarded-ad handlers only write a marked debug line and send a Fabric Answers custom
	/// event with a fixed name.
	/// </summary>
	private void OnRewardedAdRequest() {
		DDebug.Log("==== OnRewardedAdRequest", LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Request");
	}

	private void OnRewardedAdFailedToLoad(string message) {
		// The failure message is appended to the custom event name, so each distinct message shows
		// up as a separate event name in Answers.
		DDebug.Log("==== OnRewardedAdFailedToLoad, message: " + message, LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Failed To Load, message: " + message);
	}

	private void OnRewardedAdLoaded() {
		DDebug.Log("==== OnRewardedAdLoaded", LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Loaded");
	}

	private void OnRewardedAdDisplayed() {
		DDebug.Log("==== OnRewardedAdDisplayed", LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Displayed");
	}

	private void OnRewardedAdBonus() {
		DDebug.Log("==== OnRewardedAdBonus", LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Bonus");
	}

	private void OnRewardedAdClicked() {
		DDebug.Log("==== OnRewardedAdClicked", LogTags.defaultTag);
		Fabric.Answers.Answers.LogCustom("Rewarded Ad Clicked");
	}


	#region Other game events
	
	/// <summary>
	/// Recorded without SetBasicParams. The value −1 tells LogGoogleAnalsEvent to send no event
	/// value.
	/// </summary>
	private void OnShortOnRam() {
		GameEvent ddnaEvent = new GameEvent("shortOnRam");
		DDNA.Instance.RecordEvent(ddnaEvent);
		if (googleAnalytics != null) {
			LogGoogleAnalsEvent("shortOnRAM", "shortOnRAM", -1);
		}
		LogAppseeEvent("shortOnRAM");
		
		Breadcrumbs.Leave("ShowShortOnRAM");
	}
	
	private void OnAppLoading(string stage) {
		// The loading stage is sent as a parameter to DeltaDNA, as the Google Analytics event
		// action and as an Appsee property.
		GameEvent ddnaEvent = new GameEvent("appLoading");
		ddnaEvent.AddParam("loadingStage", stage);
		DDNA.Instance.RecordEvent(ddnaEvent);
		if (googleAnalytics != null) {
			LogGoogleAnalsEvent(stage, EVT_APP_LOADING, -1);
		}
		
		LogAppseeEvent(EVT_APP_LOADING, "stage", stage);
	}
	
	private void OnBundle(BundleEvent state, string message) {
		// The state is sent by its enum name, for example LOAD_REMOTE, and the free-text message
		// goes only to DeltaDNA.
		GameEvent ddnaEvent = new GameEvent("bundleEvent");
		ddnaEvent.AddParam("bundleState", state.ToString());
		ddnaEvent.AddParam("bundleMessage", message);
		DDNA.Instance.RecordEvent(ddnaEvent);
		if (googleAnalytics != null) {
			LogGoogleAnalsEvent(state.ToString(), EVT_BUNDLE, -1);
		}
		
		LogAppseeEvent(EVT_BUNDLE, "state", state.ToString());
		Breadcrumbs.Leave("OnBundle_" + state);
	}

	/// <summary>
	/// Reads _currScreen when the queued call runs, so if two screen changes are queued before the
	/// main thread gets to them, both calls report the later name.
	/// </summary>
	private void LogScreenToFirebase() {
		FirebaseAnalytics.SetCurrentScreen(_currScreen, string.Empty);
	}
	
	/// <summary>
	/// Records a full screen change. It appends to the history, updates _currScreen, queues the
	/// Firebase call, records newScreen in DeltaDNA, starts an Appsee screen, leaves a breadcrumb,
	/// and logs the screen in Google Analytics, retrying the user ID first if needed.
	/// </summary>
	private void OnNewScreen(string screenName) {
		_screensHistory.Add(screenName);
		_currScreen = screenName;

        // Deferred through Loom so that the Firebase call happens on the main thread whichever
        // thread dispatched the event.
        Loom.QueueOnMainThread(LogScreenToFirebase);
		
		LogDeltaScreen(screenName);
		
		Appsee.StartScreen(screenName); // for every new screen, appsee must be informed (and this info can`t be sent to DDNA since AppseeName will be "—")
		
		Breadcrumbs.Leave("ShowScreen_" + screenName);
		
		if (googleAnalytics != null) {
			if (!_googleAnalsIDLogged) {
				LogGoogleAnalsID();
			}
			googleAnalytics.LogScreen(screenName);
		}
	}
	
	
	/// <summary>
	/// Handles a map node like a screen for the history, Firebase, DeltaDNA and Google Analytics,
	/// but does not start an Appsee screen. Appsee gets map nodes through
	/// OnUIMapShowNodeAfterIntroEvent.
	/// </summary>
	private void OnUIMapShowNodeEvent(string view) {
		_screensHistory.Add(view);
		_currScreen = view;
		
        Loom.QueueOnMainThread(LogScreenToFirebase);
		
		LogDeltaScreen(view);
		
		googleAnalytics.LogScreen(view);
		
		Breadcrumbs.Leave("OnUiMapShowNode_" + view);
	}
	
	/// <summary>
	/// Only tells Appsee about the view. History, DeltaDNA and the other tools are not involved.
	/// </summary>
	private void OnUIMapShowNodeAfterIntroEvent(string view) {
		Appsee.StartScreen(view);
	}
	
	/// <summary>
	/// Screens, map nodes and popups all end up here, and all are recorded in DeltaDNA as newScreen
	/// with the name in screenName.
	/// </summary>
	private void LogDeltaScreen(string screenName) {
		GameEvent ddnaEvent = new GameEvent("newScreen");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("screenName", screenName);
		DDNA.Instance.RecordEvent(ddnaEvent);
	}
	
	/// <summary>
	/// A popup is pushed on _popupsStack, not on the screen history, so GetCurrScreen still returns
	/// the screen under it. _currScreen does take the popup name, so Firebase reports the popup.
	/// </summary>
	private void OnNewPopup(string popupName) {
		_popupsStack.Add(popupName);
		_currScreen = popupName;

        Loom.QueueOnMainThread(LogScreenToFirebase);
		
		LogDeltaScreen(popupName);
		
		googleAnalytics.LogScreen(popupName);
		Appsee.StartScreen(popupName); //necessary because not every pop up start a new screen, but we still need to record it on appsee
		
		Breadcrumbs.Leave("OnNewPopup_" + popupName);
	}
	
	
	/// <summary>
	/// With more than one popup open, the closed one is removed and Appsee is told the top
	/// remaining popup. For example, closing Confirm from [Shop, Confirm] leaves [Shop] and reports
	/// Shop. Otherwise the stack is emptied of that name and Appsee is told the current history
	/// screen.
	/// </summary>
	private void OnPopupClosed(string popupName) {
		Breadcrumbs.Leave("OnPopupClosed_" + popupName);
		if (_popupsStack.Count > 1) {
			if (_popupsStack.Contains(popupName)) {
				_popupsStack.Remove(popupName);
			}
	        Appsee.StartScreen(_popupsStack[_popupsStack.Count - 1]);
	    } else {
			_popupsStack.Remove(popupName);
	    	Appsee.StartScreen(GetCurrScreen());
	    }
	}
	
	#endregion
	#region Transaction events
	
	/// <summary>
	/// Builds a transaction in which the player receives amount energy refills and spends price in
	/// the chosen currency. For example, soft, 50 and 5 give 5 ENERGY_REFILL items bought for 50
	/// GOLD of type GRIND. Google Analytics gets the price as the event value.
	/// </summary>
	private void OnEnergyBought(bool currencyTypeIsSoft, int price, int amount) {
		string currencyName = currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
			"ENERGY_BOUGHT",
			TRANSACTION_TYPE_PURCHASE,
			new Product().AddItem("ENERGY_REFILL", "ENERGY", amount),
			new Product().AddVirtualCurrency(currencyName, currencyType, price)
		);
		DDNA.Instance.RecordEvent(ddnaEvent);

		LogGoogleAnalsEvent("energyBought", "transaction", price);
		LogAppseeEvent("energyBought", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("EnergyBought");
	}

	/// <summary>
	/// Like energy, but the transaction name and the Google Analytics action include the shooting
	/// range type. A type passed as "X" gives the transaction name
	/// "X_SHOOTING_RANGE_TRIALS_BOUGHT".
	/// </summary>
	private void OnShootingRangeTrialsBought(bool currencyTypeIsSoft, int price, int amount, string shootingRangeType) {
		string currencyName = currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
		                     shootingRangeType + "_SHOOTING_RANGE_TRIALS_BOUGHT",
		                     TRANSACTION_TYPE_PURCHASE,
		                     new Product().AddItem("SHOOTING_RANGE_TRIALS_REFILL", "SHOOTING_RANGE_TRIALS", amount),
		                     new Product().AddVirtualCurrency(currencyName, currencyType, price)
		                     );
		DDNA.Instance.RecordEvent(ddnaEvent);

		LogGoogleAnalsEvent("shootingRangeTrialsBought" + shootingRangeType, "transaction", price);
		LogAppseeEvent("shootingRangeTrialsBought" + shootingRangeType, GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("shootingRangeTrialsBought" + shootingRangeType);
	}
	
	/// <summary>
	/// The category comes from the item's runtime type through GetItemCategory, and the currency
	/// comes from the item's own soft flag.
	/// </summary>
	private void OnUserBoughtItem(GearItem item, string transactionSource) {
		string currencyName = item.CurrencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		_onUserBoughtItem(item.gearName, GetItemCategory(item), item.Price, currencyName, transactionSource);
	}
	
	/// <summary>
	/// Skins are identified by their unique key and always get the WEAPON_SKIN category.
	/// </summary>
	private void OnUserBoughtSkin(WeaponSkin item, string transactionSource) {
		string currencyName = item.CurrencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		_onUserBoughtItem(item.uniqueKey, "WEAPON_SKIN", item.Price, currencyName, transactionSource);
	}
	
	/// <summary>
	/// Shared by the gear and skin purchase paths. The transaction source is added before the basic
	/// parameters. One unit of the item is received and the item's price is spent.
	/// </summary>
	private void _onUserBoughtItem(string itemName, string itemCategory, int price, string currencyName, string transactionSource) {
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		ddnaEvent.AddParam("transactionSource", transactionSource);
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
			"ITEM_BOUGHT",
			TRANSACTION_TYPE_PURCHASE,
			new Product().AddItem(itemName, itemCategory, 1),
			new Product().AddVirtualCurrency(currencyName, currencyType, price)
		);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("itemBought", "transaction", price);
		LogAppseeEvent("itemBought", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnItemBought_" + itemName);
	}
	
	private void OnUserBoughtTradableGoods(TradableGoods tradableGoods, string transactionSource) {
		// Nothing is recorded for a null bundle or for a price in neither soft nor hard currency.
		// Only soft and hard prices reach the virtual currency mapping below.
		if (tradableGoods == null || tradableGoods.Price.CurrencyType == Currency.none || tradableGoods.Price.CurrencyType == Currency.real) {
			return;
		}
		
		string currencyName = tradableGoods.Price.CurrencyType == Currency.soft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		GameEvent ddnaEvent = new GameEvent("transaction");
		ddnaEvent.AddParam("transactionSource", transactionSource);
		SetBasicParams(ddnaEvent);
		
		
		//gears
		Dictionary<GearItem, int> uniqueItems = new Dictionary<GearItem, int>();
		// The gear list may hold the same item more than once. The dictionary collapses repeats
		// into a count, so [A, A, B] is reported as A × 2 and B × 1.
		foreach (var g in tradableGoods.Goods.Gears) {
			if (uniqueItems.ContainsKey(g)) {
				uniqueItems[g]++;
			} else {
				uniqueItems[g] = 1;
			}
		}
		
		//products received
		Product productsReceived = new Product();
		foreach (var g in uniqueItems) {
			productsReceived.AddItem(g.Key.gearName, GetItemCategory(g.Key), g.Value);
		}
		
		//skins
		foreach (var skin in tradableGoods.Goods.Skins) {
			// Each skin is listed once under the SKIN category.
			productsReceived.AddItem(skin.uniqueKey, "SKIN", 1);
		}
		
		//currencies
		if (tradableGoods.Goods.SoftCurrency > 0) {
			// Currency lines are added only for positive amounts, so a pack with no soft currency
			// has no GOLD line.
			productsReceived.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), (int)tradableGoods.Goods.SoftCurrency);
		}
		if (tradableGoods.Goods.HardCurrency > 0) {
			productsReceived.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), (int)tradableGoods.Goods.HardCurrency);
		}
		
		//set the actual transaction
		SetTransactionParams(ddnaEvent,
			"TRADABLE_GOODS_BOUGHT",
			TRANSACTION_TYPE_PURCHASE,
			productsReceived,
			new Product().AddVirtualCurrency(currencyName, currencyType, (int)tradableGoods.Price.Value)
		);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		// The price goes to Google Analytics as the event value, converted to long.
		LogGoogleAnalsEvent("tradableGoodsBought", "transaction", (long)tradableGoods.Price.Value);
		LogAppseeEvent("tradableGoodsBought", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnTradableGoodsBought_" + tradableGoods.Goods.PackName);
	}
	
	/// <summary>
	/// Records skipping an upgrade delivery as buying one INSTANT_UPGRADE item in the SKIP_DELIVERY
	/// category for the given price.
	/// </summary>
	private void OnInstantUpgradeDeliveryBought(bool isCurrencySoft, int price) {
		string currencyName = isCurrencySoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
			"INSTANT_UPGRADE_DELIVERY_BOUGHT",
			TRANSACTION_TYPE_PURCHASE,
			new Product().AddItem("INSTANT_UPGRADE", "SKIP_DELIVERY", 1),
			new Product().AddVirtualCurrency(currencyName, currencyType, price)
		);
		DDNA.Instance.RecordEvent(ddnaEvent);

		LogGoogleAnalsEvent("instantUpgradeDeliveryBought", "transaction", price);
		LogAppseeEvent("instantUpgradeDeliveryBought", GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("instantUpgradeDeliveryBought");
	}
	
	private void OnUserUpgradedItem(GearItem item, string name, GearItemUpgrade upgrade, int upgradeLevel) {
		// The currency comes from the upgrade definition, not from the item being upgraded. The
		// item name and level only appear in the breadcrumb.
		string currencyName = upgrade.currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
			"ITEM_UPGRADE",
			TRANSACTION_TYPE_PURCHASE,
			new Product().AddItem(upgrade.name, GetItemCategory(upgrade), 1),
			new Product().AddVirtualCurrency(currencyName, currencyType, upgrade.Price)
		);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("itemUpgrade", "transaction", upgrade.Price);
		LogAppseeEvent("itemUpgrade", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnItemUpgraded_" + item.gearName + "_" + name + "_" + upgradeLevel);
	}
	
	#endregion
	#region Mission events
	
	private void OnMissionAbandoned(ChallengeMission mission) {
		// The event name goes through GetMissionEvenetName, so a shooting range mission is
		// recorded as pvpMissionAbandoned and every other type as missionAbandoned. Upload follows
		// recording so the event is sent with the session still active.
		GameEvent ddnaEvent = new GameEvent(GetMissionEvenetName(mission.missionType, "missionAbandoned"));
		SetBasicParams(ddnaEvent);
		SetMissionParams(ddnaEvent);
		DDNA.Instance.RecordEvent(ddnaEvent);
		DDNA.Instance.Upload();
		
		// Google Analytics gets the mission name as the label, which replaces the default client
		// version label.
		LogGoogleAnalsEvent(GetMissionEvenetName(mission.missionType, "missionAbandoned"), "mission", mission.MissionName);
		LogAppseeEvent(GetMissionEvenetName(mission.missionType, "missionAbandoned"), GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnMissionAbandoned");
	}
	
	/// <summary>
	/// Records a won mission with performance data. Frame times arrive in seconds and are sent in
	/// milliseconds, so 0.016 becomes 16. The player's skill is sent as a floored percentage, so
	/// 0.756 becomes 75.
	/// </summary>
	private void OnMissionCompleted(ChallengeMission mission, float reward, float fps, float minFrameTime, float maxFrameTime) {
		GameEvent ddnaEvent = new GameEvent(GetMissionEvenetName(mission.missionType, "missionCompleted"));
		SetBasicParams(ddnaEvent);
		SetMissionParams(ddnaEvent);
		// For shooting range missions the reward argument is replaced by the current score.
		// Depending on the mode, either the points or the elapsed time in milliseconds is added,
		// so 12.345 s becomes 12345. The friends count is added as well.
		if (mission.missionType == ChallengeMission.Type.shootingRange) {
			reward = ShootingRangeScore.ActiveInstance.Score;
			if ((mission.missionScene as ShootingRangeMissionScene).missionType == ShootingRangeMissionScene.ShootingRangeMissionType.byPoints) {
				ddnaEvent.AddParam("shootingRangePointsScore", (int)ShootingRangeScore.ActiveInstance.Score);
			} else {
				ddnaEvent.AddParam("shootingRangeTimeScore", (int)(MissionTimer.ActiveInstance.Time * 1000));
			}
			ddnaEvent.AddParam("friendsCount", FacebookManager.Instance.FriendsCount);
		}
		// −1 stands for a player without a health component. Otherwise the health is rounded to
		// the nearest whole number.
		ddnaEvent.AddParam("playerHealth", (PlayerManager.instance.playerHealth != null ? Mathf.RoundToInt(PlayerManager.instance.playerHealth.HealthValue) : -1));
		ddnaEvent.AddParam("fps", fps);
		ddnaEvent.AddParam("frameMinTime", minFrameTime * 1000);
		ddnaEvent.AddParam("frameMaxTime", maxFrameTime * 1000);
		// The reward is reported as soft currency, rounded up, so 12.2 becomes 13.
		ddnaEvent.AddParam("reward", 
			new Params().AddParam(
				"rewardName", GameAnalytics.SOFT_CURRENCY_NAME
			).AddParam(
				"rewardProducts",
				new Product().AddVirtualCurrency(GameAnalytics.SOFT_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.SOFT_CURRENCY_NAME), Mathf.CeilToInt(reward))
			)
		);
		ddnaEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));
		DDNA.Instance.RecordEvent(ddnaEvent);
		DDNA.Instance.Upload();
		
		// Google Analytics gets the missionName parameter that SetMissionParams put into this
		// event.
		LogGoogleAnalsEvent(GetMissionEvenetName(mission.missionType, "missionCompleted"), "mission", (GameEvent2Dictionary(ddnaEvent))["missionName"] as string);
		LogAppseeEvent(GetMissionEvenetName(mission.missionType, "missionCompleted"), GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave("missionCompleted_"+mission.missionSet+"_"+mission.missionType+"_"+mission.missionIndex);

		checkpointIndex = 0;
	}
	
	/// <summary>
	/// Works only when the player is signed in to Play Games. The stats request is asynchronous,
	/// and the event is recorded from its callback.
	/// </summary>
	private void OnAndroidPlayerStats(string sentFrom) {
		if (PlayGamesPlatform.Instance.IsAuthenticated ()) {
			(Social.localUser as PlayGamesLocalUser).GetStats((CommonStatusCodes rc, PlayerStats stats) =>  {
				// Stats are used only when the status code is zero or below and the stats report
				// themselves as valid. Any other result is logged as an error together with the
				// code.
				if (rc <= 0 && stats.Valid) {
					bool isLogged = false;
					GameEvent playerStatsEvent = new GameEvent("playerStats");
					if (stats.HasAvgSessonLength ()) {
						playerStatsEvent.AddParam ("psAvgSessonLength", stats.AvgSessonLength);
						isLogged = true;
					}
					if (stats.HasChurnProbability ()) {
						playerStatsEvent.AddParam ("psChurnProbability", stats.ChurnProbability);
						isLogged = true;
					}
					if (stats.HasDaysSinceLastPlayed ()) {
						playerStatsEvent.AddParam ("psDaysSinceLastPlayed", stats.DaysSinceLastPlayed);
						isLogged = true;
					}
					if (stats.HasNumberOfPurchases ()) {
						playerStatsEvent.AddParam ("psNumberOfPurchases", stats.NumberOfPurchases);
						isLogged = true;
					}
					if (stats.HasNumberOfSessions ()) {
						playerStatsEvent.AddParam ("psNumberOfSessions", stats.NumberOfSessions);
						isLogged = true;
			}
					if (stats.HasSessPercentile ()) {
						playerStatsEvent.AddParam ("psSessPercentile", stats.SessPercentile);
						isLogged = true;
					}
					if (stats.HasSpendPercentile ()) {
						playerStatsEvent.AddParam ("psSpendPercentile", stats.SpendPercentile);
						isLogged = true;
					}
					// Spend probability has no Has check, so a value of zero or more is taken as
					// present.
					if (stats.SpendProbability >= 0) {
						playerStatsEvent.AddParam ("psSpendProbability", stats.SpendProbability);
						isLogged = true;
					}
					// The event is recorded only if at least one statistic was added, and it
					// carries the place the request came from. No basic parameters are attached.
					if (isLogged) {
						playerStatsEvent.AddParam ("sourcePlace", sentFrom);
						DDNA.Instance.RecordEvent (playerStatsEvent);
					}
				} else {
					DDebug.LogError ("GPG Player Stats error nr: " + rc, LogTags.defaultTag);
				}
			});
		}
	}
	
	/// <summary>
	/// The event name is always missionFailed, without the mission type prefix used by the other
	/// mission events. killedEnemies is −1 when no ScoreManager exists.
	/// </summary>
	private void OnMissionFailed(ChallengeMission mission, string reason, float fps, float minFrameTime, float maxFrameTime) {
		GameEvent ddnaEvent = new GameEvent("missionFailed");
		SetBasicParams(ddnaEvent);
		SetMissionParams(ddnaEvent);
		ddnaEvent.AddParam("terminationReason", reason);
		ddnaEvent.AddParam("killedEnemies", ScoreManager.Instance != null ? ScoreManager.Instance.KillCount : -1);
		ddnaEvent.AddParam("fps", fps);
		ddnaEvent.AddParam("frameMinTime", minFrameTime * 1000);
		ddnaEvent.AddParam("frameMaxTime", maxFrameTime * 1000);
		ddnaEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));
		DDNA.Instance.RecordEvent(ddnaEvent);
		DDNA.Instance.Upload();
		
		// The mission name for the Google Analytics label is read back from the event's own
		// parameters.
		LogGoogleAnalsEvent("missionFailed", "mission", (GameEvent2Dictionary(ddnaEvent))["missionName"] as string);
		LogAppseeEvent("missionFailed", GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("OnMissionFailed_"+mission.missionSet+"_"+mission.missionType+"_"+mission.missionIndex+"_"+reason);

		checkpointIndex = 0;
	}
	
	/// <summary>
	/// Records a mission start with the prefixed event name and the player's skill. An immediate
	/// upload happens only when the current mission has logMissionProgress set, which matches the
	/// missions that send checkpoint events.
	/// </summary>
	private void OnMissionStarted(ChallengeMission mission) {
		string eventName = GetMissionEvenetName(mission.missionType, "missionStarted"); 
		GameEvent ddnaEvent = new GameEvent(eventName);
		SetBasicParams(ddnaEvent);
		SetMissionParams(ddnaEvent);
        ddnaEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));
        DDNA.Instance.RecordEvent(ddnaEvent);
        if (ChallengeBalance.instance && ChallengeBalance.instance.currentMission && ChallengeBalance.instance.currentMission.logMissionProgress) 
        {
            DDNA.Instance.Upload();
        }
		
		LogGoogleAnalsEvent(eventName, "mission", (GameEvent2Dictionary(ddnaEvent))["missionName"] as string);
		LogAppseeEvent(eventName, GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave(eventName+"_"+mission.missionSet+"_"+mission.missionType+"_"+mission.missionIndex);
	}
	
	/// <summary>
	/// Records the player choosing a mission. Unlike start, complete and fail, it does not upload
	/// right away.
	/// </summary>
	private void OnMissionSelected(ChallengeMission mission) {
		GameEvent ddnaEvent = new GameEvent("missionSelected");
		SetBasicParams(ddnaEvent);
		SetMissionParams(ddnaEvent);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("missionSelected", "mission", (GameEvent2Dictionary(ddnaEvent))["missionName"] as string);
		LogAppseeEvent("missionSelected", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnMissionSelected_"+mission.missionSet+"_"+mission.missionType+"_"+mission.missionIndex);
	}
	
	#endregion
	#region Bonus events
	
	/// <summary>
	/// Records the new rank name and a hard currency reward rounded up, so 2.1 becomes 3. Google
	/// Analytics gets no value.
	/// </summary>
	private void OnLevelUp(string rankName, float hardCurrencyBonus) {
		GameEvent ddnaEvent = new GameEvent("levelUp");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("levelUpName", rankName).AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", GameAnalytics.HARD_CURRENCY_NAME
				).AddParam(
					"rewardProducts",
					new Product().AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), Mathf.CeilToInt(hardCurrencyBonus))
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(rankName, "levelUp");
		LogAppseeEvent("levelUp", GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave("OnLevelUp_" + rankName);
	}
	
	/// <summary>
	/// Both currencies are listed in the reward, even when one of them is 0, under the combined
	/// CURRENCY reward name.
	/// </summary>
	private void OnBonus(string bonusName, int softCurrency = 0, int hardCurrency = 0) {
		Product rewardProducts = new Product();
		rewardProducts.AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), Mathf.CeilToInt((float)hardCurrency));
		rewardProducts.AddVirtualCurrency(GameAnalytics.SOFT_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.SOFT_CURRENCY_NAME), Mathf.CeilToInt((float)softCurrency));
		
		GameEvent ddnaEvent = new GameEvent("bonus");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("bonusName", bonusName).AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", GameAnalytics.CURRENCY_NAME
				).AddParam(
					"rewardProducts",
					rewardProducts
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(bonusName, "bonus");
		LogAppseeEvent("bonus", GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave("OnBonus_" + bonusName);
	}
	
	/// <summary>
	/// Records a single-currency bonus named "Currency bonus". The reward name is the currency's
	/// own name.
	/// </summary>
	private void OnCurrencyBonus(bool currencyTypeIsSoft, int bonus) {
		string currencyName = currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		Product rewardProducts = new Product();
		rewardProducts.AddVirtualCurrency(currencyName, currencyType, bonus);
		
		GameEvent ddnaEvent = new GameEvent("bonus");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("bonusName", "Currency bonus").AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", currencyName
				).AddParam(
					"rewardProducts",
					rewardProducts
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("currencyBonus", "bonus", bonus);
		LogAppseeEvent("currencyBonus", GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave("OnCurrencyBonus");
	}
	
	/// <summary>
	/// Records a crate as a transaction named after the crate type, always paid in hard currency.
	/// Eagles and coins are listed only when positive, and the weapon only when present.
	/// </summary>
	private void OnCrateBought(string crateType, int price, int eagles, int coins, WeaponItem weapon) {
		Product reward = new Product();
		if (eagles > 0) {
			reward.AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), eagles);
		}
		if (coins > 0) {
			reward.AddVirtualCurrency(GameAnalytics.SOFT_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.SOFT_CURRENCY_NAME), coins);
		}
		if (weapon != null) {
			reward.AddItem(weapon.gearName, GetItemCategory(weapon), 1);
		}
		
		Product spent = new Product().AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), price);
		
		GameEvent ddnaEvent = new GameEvent("transaction");
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent,
			crateType,
			TRANSACTION_TYPE_PURCHASE,
			reward,
			spent
		);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(crateType, "transaction", price);
		LogAppseeEvent(crateType, GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnCrateBought_" + crateType);
	}
	
	/// <summary>
	/// Records a finished daily task by name. The Appsee event name differs from the DeltaDNA one.
	/// </summary>
	private void OnDailyTaskCompleted(string taskName) {		
		GameEvent ddnaEvent = new GameEvent("taskCompleted");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("taskName", taskName);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(taskName, "taskCompleted");
		LogAppseeEvent("OnDailyTaskCompleted", GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("OnDailyTaskCompleted");
	}
	
	/// <summary>
	/// Recorded as a bonus named dailyTask. Both currencies are always listed, even when zero.
	/// </summary>
	private void OnDailyTaskRewardClaimed(string taskName, int eagles, int coins) {
		Product rewardProducts = new Product();
		rewardProducts.AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), eagles);
		rewardProducts.AddVirtualCurrency(GameAnalytics.SOFT_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.SOFT_CURRENCY_NAME), coins);
		
		GameEvent ddnaEvent = new GameEvent("bonus");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("bonusName", "dailyTask").AddParam(
				"taskName", taskName
			).AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", GameAnalytics.CURRENCY_NAME
				).AddParam(
					"rewardProducts",
					rewardProducts
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("dailyTask", "bonus");
		LogAppseeEvent("OnDailyTaskRewardClaimed", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnDailyTaskRewardClaimed");
	}

	/// <summary>
	/// Uses the same bonus layout as daily tasks. The achievement name goes under the taskName key.
	/// </summary>
	private void OnAchievementClaimed(string achievementName, int eagles, int coins) {
		Product rewardProducts = new Product();
		rewardProducts.AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), eagles);
		rewardProducts.AddVirtualCurrency(GameAnalytics.SOFT_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.SOFT_CURRENCY_NAME), coins);
		
		GameEvent ddnaEvent = new GameEvent("bonus");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("bonusName", "achievement").AddParam(
				"taskName", achievementName
			).AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", GameAnalytics.CURRENCY_NAME
				).AddParam(
					"rewardProducts",
					rewardProducts
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("OnAchievementClaimed", "bonus");
		LogAppseeEvent("OnAchievementClaimed", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnAchievementClaimed");
	}
	
	#endregion
	#region Social events
	
	/// <summary>
	/// Records a social action without basic parameters. The platform defaults to FACEBOOK when the
	/// caller leaves it out.
	/// </summary>
	private void OnSocialActivity(string type, string platform = "FACEBOOK") {
		GameEvent ddnaEvent = new GameEvent("social");
		ddnaEvent.AddParam("socialPlatform", platform);
		ddnaEvent.AddParam("socialType", type);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("OnSocialActivity_" + type, "social");
		LogAppseeEvent("OnSocialActivity", GameEvent2Dictionary(ddnaEvent));
	}
	
	/// <summary>
	/// Null or empty usernames and user IDs are sent as "notSet", so both keys are always present.
	/// </summary>
	private void OnFacebookConnect(string username, string userID) {
		GameEvent ddnaEvent = new GameEvent("socialConnect");
		ddnaEvent.AddParam("socialPlatform", "FACEBOOK");
		ddnaEvent.AddParam("clientVersion", _clientVersion);
		if (!string.IsNullOrEmpty(username)) {
			ddnaEvent.AddParam("socialAlias", username);
		} else {
			ddnaEvent.AddParam("socialAlias", "notSet");
		}
		if (!string.IsNullOrEmpty(userID)) {
			ddnaEvent.AddParam("connectedUserID", userID);
		} else {
			ddnaEvent.AddParam("connectedUserID", "notSet");
		}
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("OnLoggedToFacebook", "social");
		LogAppseeEvent("OnLoggedToFacebook", GameEvent2Dictionary(ddnaEvent));
	}

	private void OnFacebookLinkError() {
		Fabric.Answers.Answers.LogCustom("FB Link Error");
	}


	/// <summary>
	/// The alias is always "none". A missing user ID is sent as "notSet".
	/// </summary>
	private void OnFirebaseConnect(string userID) {
		GameEvent ddnaEvent = new GameEvent("socialConnect");
		ddnaEvent.AddParam("socialPlatform", "FIREBASE");
		ddnaEvent.AddParam("clientVersion", _clientVersion);
		ddnaEvent.AddParam("socialAlias", "none");
		if (!string.IsNullOrEmpty(userID)) {
			ddnaEvent.AddParam("connectedUserID", userID);
		} else {
			ddnaEvent.AddParam("connectedUserID", "notSet");
		}
		DDNA.Instance.RecordEvent(ddnaEvent);

		LogGoogleAnalsEvent("OnLoggedToFirebase", "firebase");
		LogAppseeEvent("OnLoggedToFirebase", GameEvent2Dictionary(ddnaEvent));
	}

	private void OnInvitesSent(string inviteType = "FACEBOOK") {
		GameEvent ddnaEvent = new GameEvent("inviteSent");
		ddnaEvent.AddParam("inviteType", inviteType);
		ddnaEvent.AddParam("uniqueTracking", "NOT_SET");
		Dictionary<string, object> idParams = new Dictionary<string, object>();
		idParams.Add("recipientID", "unknownID");
		// Recipients always holds exactly one entry with fixed values, however many invites were
		// sent.
		ddnaEvent.AddParam("recipients", new Dictionary<string, object>[] { idParams });
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("OnInvitesSent", "social");
		LogAppseeEvent("OnInvitesSent", GameEvent2Dictionary(ddnaEvent));
	}
	
	/// <summary>
	/// The eagles amount is an int, so rounding it up changes nothing. The reward goes to DeltaDNA,
	/// and Google Analytics gets the amount as its value.
	/// </summary>
	private void OnFacebookShare(string rewardName, int eaglesForShare) {
		Product rewardProducts = new Product();
		rewardProducts.AddVirtualCurrency(GameAnalytics.HARD_CURRENCY_NAME, GameAnalytics.instance.GetCurrencyType(GameAnalytics.HARD_CURRENCY_NAME), Mathf.CeilToInt((float)eaglesForShare));
		
		GameEvent ddnaEvent = new GameEvent("socialReward");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("socialPlatform", "FACEBOOK").AddParam(
				"reward",
				new Params().AddParam(
					"rewardName", GameAnalytics.CURRENCY_NAME
				).AddParam(
					"rewardProducts",
					rewardProducts
				)
			);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(rewardName, "eaglesForShareReward", eaglesForShare);
		LogAppseeEvent("eaglesForShareReward", GameEvent2Dictionary(ddnaEvent));
		Breadcrumbs.Leave("OnFacebookShare");
	}
	
	#endregion
	#region IAP
	/// <summary>
	/// Records a real-money purchase or restore. Received goods are counted like tradable goods,
	/// while the price is sent as real currency in minor units from ParseCurrencyForDDNA. The same
	/// purchase is then reported to Google Analytics, Appsee and Fabric Answers.
	/// </summary>
	private void PurchaseTransaction(PMProductInfo productInfo, IAPTransactionData transactionData, string transactionName) {
		GameEvent ddnaEvent = new GameEvent("transaction");
		
		//prepare products receieved information
		Dictionary<GearItem, int> uniqueItems = new Dictionary<GearItem, int>();
		// Repeated gear entries are merged into one line with a count, as in
		// OnUserBoughtTradableGoods.
		foreach (var g in productInfo.TradableGoods.Goods.Gears) {
			if (uniqueItems.ContainsKey(g)) {
				uniqueItems[g]++;
			} else {
				uniqueItems[g] = 1;
			}
		}
		
		Product productsReceieved = new Product();
		foreach (var g in uniqueItems) {
			productsReceieved.AddItem(g.Key.gearName, GetItemCategory(g.Key), g.Value);
		}
		if (productInfo.TradableGoods.Goods.SoftCurrency > 0) {
			// Currency amounts are rounded to the nearest integer here, while the virtual-goods
			// path in OnUserBoughtTradableGoods truncates instead.
			productsReceieved.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), Mathf.RoundToInt(productInfo.TradableGoods.Goods.SoftCurrency));
		}
		if (productInfo.TradableGoods.Goods.HardCurrency > 0) {
			productsReceieved.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), Mathf.RoundToInt(productInfo.TradableGoods.Goods.HardCurrency));
		}

		//prepare products spent information
		Product productsSpent = new Product();
		// The unconverted price is kept for Google Analytics and Fabric Answers. Only DeltaDNA
		// gets minor units, so 4.99 in USD is sent as 499.
		float value = productInfo.TradableGoods.Price.Value;
		productsSpent.SetRealCurrency(productInfo.TradableGoods.Price.CurrencyCode, ParseCurrencyForDDNA(value, productInfo.TradableGoods.Price.CurrencyCode));
		
		// special parameters
		ddnaEvent.AddParam("transactionReceipt", transactionData.receipt);
		// Transaction IDs longer than 72 characters are cut to their first 72, and shorter ones
		// pass through unchanged.
		ddnaEvent.AddParam("transactionID", transactionData.transactionID.Length > 72 ? transactionData.transactionID.Substring(0,72) : transactionData.transactionID);
		ddnaEvent.AddParam("transactionSource", transactionData.transactionSource);
		// An empty or null reason is sent as "notApplied".
		ddnaEvent.AddParam("transactionReason", string.IsNullOrEmpty(transactionData.transactionReason) ? "notApplied" : transactionData.transactionReason);
		ddnaEvent.AddParam("transactionServer", "GOOGLE");
		ddnaEvent.AddParam("transactionReceiptSignature", transactionData.receiptSignature);
		// Basic and transaction parameters are added after the receipt fields. productID is added
		// last, next to the transaction name.
		SetBasicParams(ddnaEvent);
		SetTransactionParams(ddnaEvent, transactionName, TRANSACTION_TYPE_PURCHASE, productsReceieved, productsSpent);
		ddnaEvent.AddParam("productID", productInfo.productID);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		googleAnalytics.LogTransaction(productInfo.productID, PMPurchaseController.TabType2String(productInfo.tabType), value, 0, 0, productInfo.TradableGoods.Price.CurrencyCode);
		LogAppseeEvent(transactionName, GameEvent2Dictionary(ddnaEvent));
		Fabric.Answers.Answers.LogPurchase(
			price: (decimal)value,
			currency: productInfo.TradableGoods.Price.CurrencyCode,
			success: true,
			itemName: productInfo.name,
			itemType: PMPurchaseController.TabType2String(productInfo.tabType),
			itemId: productInfo.productID
		);
		
		Breadcrumbs.Leave(transactionName + "_" + productInfo.productID);
	}

	/// <summary>
	/// Apart from recording the purchase, any successful purchase turns interstitial ads off in the
	/// user preferences.
	/// </summary>
	private void OnProductPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        PurchaseTransaction(productInfo, transactionData, "IAP_PURCHASE");
        UserPreferences.ShowInterstitials = false;
     }

	/// <summary>
	/// Restores are recorded exactly like purchases, but under the IAP_RESTORE transaction name.
	/// Interstitials are left as they are.
	/// </summary>
	private void OnProductRestored(PMProductInfo productInfo, IAPTransactionData transactionData) {
		PurchaseTransaction(productInfo, transactionData, "IAP_RESTORE");
	}
	
	/// <summary>
	/// Needs a current mission in ChallengeBalance, since the mission's name and type are read
	/// without a null check.
	/// </summary>
	private void OnPowerUpUsed(GearItem item) {
		var mission = ChallengeBalance.instance.currentMission;
		GameEvent ddnaEvent = new GameEvent("powerUpUsed");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("powerUpName", item.gearName).AddParam("missionName", mission.MissionName).AddParam("missionType", mission.MissionTypeName);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(item.gearName, "powerUpUsed");
		LogAppseeEvent("powerUpUsed", GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("powerUpUsed_"+item.gearName);
	}
	#endregion
	#region Settings events
	
	/// <summary>
	/// Records the changed option along with a snapshot of the current controls, sound, graphics
	/// quality and swipe settings.
	/// </summary>
	private void OnSettingsChanged(string option, string action) {
		GameEvent ddnaEvent = new GameEvent("options");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("option", option).AddParam("action", action)
			.AddParam("gameControlsType", GetGameControlsType(UserPreferences.currentControlsType))
			.AddParam("gameFXSounds", AreFXSoundsON())
			.AddParam("gameGraphicsQuality", (int)QualityController.GetQuality())
			.AddParam("gameSwipeSensitivity", GetSwipeSensitivity());
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(option, "options");
		LogAppseeEvent("options", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnSettingsChanged_" + option + "_" + action);
	}
	#endregion
	#region Rate events
	/// <summary>
	/// The rating, currency promo and special promo results all use the same layout: basic
	/// parameters plus the result string from ActionResult2String.
	/// </summary>
	private void OnGameRateResult(ActionResult result) {
		GameEvent ddnaEvent = new GameEvent("rateResult");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("actionResult", ActionResult2String(result));
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(ActionResult2String(result), "rateResult");
		LogAppseeEvent("rateResult", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnGameRateResult_"+result);
	}
	#endregion
	#region Ads
	/// <summary>
	/// Records only that a currency promo was terminated, with basic parameters and no further
	/// data.
	/// </summary>
	private void OnCurrencyPromoTerminated() {
		GameEvent ddnaEvent = new GameEvent("currencyPromoTerminated");
		SetBasicParams(ddnaEvent);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent("currencyPromoTerminated", "currencyPromoTerminated");
		LogAppseeEvent("currencyPromoTerminated", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnCurrencyPromoTerminated");
	}
	
	private void OnCurrencyPromoResult(ActionResult result) {
		GameEvent ddnaEvent = new GameEvent("currencyPromoResult");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("actionResult", ActionResult2String(result));
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(ActionResult2String(result), "currencyPromoResult");
		LogAppseeEvent("currencyPromoResult", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnCurrencyPromoResult_"+result);
	}
	
	/// <summary>
	/// Records how much currency was missing, which currency it was and why it was requested.
	/// Google Analytics uses the reason as the action and the amount as the value.
	/// </summary>
	private void OnShortOnCurrency(bool isCurrencySoft, int amount, string requestReason) {
		GameEvent ddnaEvent = new GameEvent("shortOnCurrency");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("virtualCurrencyAmount", amount).AddParam("virtualCurrencyName", GetCurrencyName(isCurrencySoft)).AddParam("virtualCurrencyType", GetCurrencyType(isCurrencySoft)).AddParam("currencyRequestReason", requestReason);
		DDNA.Instance.RecordEvent(ddnaEvent);

		LogGoogleAnalsEvent(requestReason, "shortOnCurrency", amount);
		LogAppseeEvent("shortOnCurrency", GameEvent2Dictionary(ddnaEvent));

		Breadcrumbs.Leave("OnShortOnCurrency_"+requestReason);
	}
	
	private void OnSpecialOfferResult(ActionResult result) {
		GameEvent ddnaEvent = new GameEvent("specialPromoResult");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("actionResult", ActionResult2String(result));
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(ActionResult2String(result), "specialPromoResult");
		LogAppseeEvent("specialPromoResult", GameEvent2Dictionary(ddnaEvent));
		
		Breadcrumbs.Leave("OnSpecialOfferResult_"+result);
	}
	
	#endregion
	
	#region adjust
	/// <summary>
	/// Nothing is recorded until DeltaDNA exists and has started, since attribution can arrive
	/// before that.
	/// </summary>
	private void OnAdjustResponse(AdjustAttribution responseData) {
		if (DDNA.Instance == null || !DDNA.Instance.HasStarted) {
			return;
		}
		GameEvent ddnaEvent = new GameEvent("adjustAttribution");
		// Joins network and campaign with " -> ", using an empty string for a missing part.
		// Network "N" with no campaign gives "N -> ".
		ddnaEvent.AddParam("acquisitionChannel", (String.IsNullOrEmpty(responseData.network) ? String.Empty : responseData.network) + " -> " + (String.IsNullOrEmpty(responseData.campaign) ? String.Empty : responseData.campaign));
		if (!String.IsNullOrEmpty(responseData.adgroup)) {
			ddnaEvent.AddParam("adjAttrAdgroup", responseData.adgroup);
		}
		if (!String.IsNullOrEmpty(responseData.campaign)) {
			ddnaEvent.AddParam("adjAttrCampaign ", responseData.campaign);
		}
		if (!String.IsNullOrEmpty(responseData.creative)) {
			ddnaEvent.AddParam("adjAttrCreative", responseData.creative);
		}
		if (!String.IsNullOrEmpty(responseData.network)) {
			ddnaEvent.AddParam("adjAttrNetwork", responseData.network);
		}
		if (!String.IsNullOrEmpty(responseData.trackerName)) {
			ddnaEvent.AddParam("adjAttrTrackerName", responseData.trackerName);
		}
		if (!String.IsNullOrEmpty(responseData.trackerToken)) {
			ddnaEvent.AddParam("adjAttrTrackerToken", responseData.trackerToken);
		}
		if (!String.IsNullOrEmpty(responseData.creative)) {
			ddnaEvent.AddParam("adjAttrCreative ", responseData.creative);
		}
		if (!String.IsNullOrEmpty(_clientVersion)) {
			ddnaEvent.AddParam("clientVersion", _clientVersion);
		}
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogAppseeEvent("adjustAttribution", GameEvent2Dictionary(ddnaEvent));
	}
	#endregion
	#region notification
	/// <summary>
	/// The parameters are chained directly on the new event. No basic parameters are attached, and
	/// the breadcrumb does not include the name.
	/// </summary>
	private void OnNotificationOpened(int id, bool launchedApp, string name) {
		GameEvent ddnaEvent = new GameEvent("notificationOpened")
			.AddParam("notificationId", id)
			.AddParam("notificationLaunch", launchedApp)
			.AddParam("notificationName", name)
			.AddParam("clientVersion", _clientVersion);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		Breadcrumbs.Leave("OnNotificationOpened_");
	}

	#endregion
	#region other
	/// <summary>
	/// Records the genuineness status string together with basic parameters.
	/// </summary>
	private void OnApplicationGenuine(string status) {
		GameEvent ddnaEvent = new GameEvent("applicationGenuine");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("genuineStatus", status);
		DDNA.Instance.RecordEvent(ddnaEvent);
	}
	#endregion
	
	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData) {
		// Only messages containing one of these two verification texts are recorded. All other
		// purchase failures leave no DeltaDNA event.
		if (message.Contains("Iap verification failed.") || message.Contains("Iap server verification failed. ")) {
			var ddnaEvent = new GameEvent("iapVerificationError");
			SetBasicParams(ddnaEvent);
			// All the failure details are packed into one quoted "state" string, not into separate
			// parameters.
			ddnaEvent.AddParam("state", "product: \"" + productID + "\", source: " + transactionData.transactionSource + ". Fail message: \"" + message + "\". Reason: \"" + transactionData.transactionReason + "\". Transaction ID: \"" + transactionData.transactionID + "\". Signature: \"" + transactionData.receiptSignature + "\"");
			DDNA.Instance.RecordEvent(ddnaEvent);
			Breadcrumbs.Leave("OnIapPurchaseFailed");
		}
	}

    /// <summary>
    /// Records a checkpoint only while a current mission exists and has logMissionProgress set. The
    /// index comes from the shared counter, so the first checkpoint after a mission end is 1.
    /// </summary>
    private void OnMissionProgress(string checkpoint)
    {
        if (ChallengeBalance.instance == null 
            || ChallengeBalance.instance.currentMission == null)
        {
            return;
        }
        if (!ChallengeBalance.instance.currentMission.logMissionProgress)
        {
            return;
        }
        GameEvent ddnaEvent = new GameEvent("missionProgress");
        SetBasicParams(ddnaEvent);
        SetMissionParams(ddnaEvent);
        ddnaEvent.AddParam("checkpoint", checkpoint);
        ddnaEvent.AddParam("checkpointIndex", ++checkpointIndex);
        FPSCounter.FPSPerformance performanceData = FPSCounter.ReadPerformanceData(true);
        // Frame times from FPSCounter are converted from seconds to milliseconds, the same way the
        // mission end events do it.
        ddnaEvent.AddParam("fps", performanceData.fps);
        ddnaEvent.AddParam("frameMaxTime", performanceData.frameTime.max * 1000);
        ddnaEvent.AddParam("frameMinTime", performanceData.frameTime.min * 1000);
        DDNA.Instance.RecordEvent(ddnaEvent);
        Breadcrumbs.Leave("OnMissionProgress_" + checkpoint);
    }
	
	#endregion
	
	#region AUXILIARY METHODS
	private List<ChallengeMission> firstWorldMissions;
	/// <summary>
	/// PlayerPrefs key under which SwitchEngageURLs stores the chosen engage URL and from which
	/// IsEngageURLDebug reads it.
	/// </summary>
	private const string	ENGAGE_URL_KEY = "engageURLforDDNA";
	
	/// <summary>
	/// Reports whether the DeltaDNA SDK has started, which Start triggers through StartSDK.
	/// </summary>
	public static bool IsAvailable() {
		return DDNA.Instance.HasStarted;
	}
	
	private int ParseCurrencyForDDNA(float value, string currencyCode) {
		// Only JPY, in any letter case, is sent as is. Every other code is scaled by 100 and
		// rounded, so 4.99 in USD becomes 499 while 480 in JPY stays 480.
		float multiplier = currencyCode.ToLower() == "jpy" ? 1f : 100f;
		return Mathf.RoundToInt(value * multiplier);
	}
	
	/// <summary>
	/// Flips between the two engage URLs based on the stored value, stores the new one and returns
	/// true when debug is now selected. With nothing stored, the default is production, so the
	/// first call selects debug and returns true.
	/// </summary>
	public static bool SwitchEngageURLs() {
		bool isDebug = IsEngageURLDebug();
		if (isDebug) {
			ENGAGE_URL = ENGAGE_PRODUCTION_URL;
		} else {
			ENGAGE_URL = ENGAGE_DEBUG_URL;
		}
		PlayerPrefs.SetString(ENGAGE_URL_KEY, ENGAGE_URL);
		return !isDebug;
	}
	
	public static bool IsEngageURLDebug() {
		// A missing key falls back to the production URL, which counts as not debug.
		string engageURL = PlayerPrefs.GetString(ENGAGE_URL_KEY, ENGAGE_PRODUCTION_URL);
		if (engageURL == ENGAGE_DEBUG_URL || engageURL == ENGAGE_DEBUG_URL.Replace("https://", "http://")) {
			return true;
		}
		return false;
	}
	
	/**
	 * log logic methods
	 */
	
	// Log application sate: start, pause, resume
	private void LogApplicationState(string state) {
		// Records pause, resume or quit in all three of DeltaDNA, Google Analytics and Appsee.
		GameEvent ddnaEvent = new GameEvent("applicationState");
		SetBasicParams(ddnaEvent);
		ddnaEvent.AddParam("state", state);
		DDNA.Instance.RecordEvent(ddnaEvent);
		
		LogGoogleAnalsEvent(state, "applicationState");
		LogAppseeEvent("applicationState", "state", state);

		Breadcrumbs.Leave("LogApplicationState_"+state);
	}
	
	// Log google analytics event
	private void LogGoogleAnalsEvent(string eventAction, string eventCategory, long value = -1) {
		// Passes an empty label, so the event is labelled with the client version.
		LogGoogleAnalsEvent(eventAction, eventCategory, String.Empty, value);
	}

	// Log google analytics event
	private void LogGoogleAnalsEvent(string eventAction, string eventCategory, string eventLabel, long value = -1) {
		// −1 means no value. For example, value 50 sets the event value to 50 and −1 sets none. An
		// empty label becomes _clientVersion. Nothing is sent while Google Analytics has no
		// instance.
		if (googleAnalytics != null) {
			EventHitBuilder hitBuilder = new EventHitBuilder();
			hitBuilder.SetEventCategory(eventCategory);
			hitBuilder.SetEventAction(eventAction);
			hitBuilder.SetEventLabel(String.IsNullOrEmpty(eventLabel) ? _clientVersion : eventLabel);
			if (value != -1) {
				hitBuilder.SetEventValue(value);
			}
			googleAnalytics.LogEvent(hitBuilder);
		}
	}
	
	private void LogGoogleAnalsID() {
		// Sets the DeltaDNA user ID as the Google Analytics user ID at most once. The call does
		// nothing while the instance is missing.
		if (!_googleAnalsIDLogged && googleAnalytics != null) {
			googleAnalytics.SetUserIDOverride(DDNA.Instance.UserID);
			_googleAnalsIDLogged = true;
		}
	}

	
	// Log appsee event
	private void LogAppseeEvent(string eventName, string propertyName, object propertyValue) {
		// Wraps a single property into a one-entry dictionary for the general overload.
		LogAppseeEvent(eventName, new Dictionary<string, object> { { propertyName, propertyValue } });
	}
	
	// Log appsee event
	private void LogAppseeEvent(string eventName) {
		// Passes null so the general overload uses the Appsee call without properties.
		LogAppseeEvent(eventName, null);
	}
	
	// Log appsee event
	private void LogAppseeEvent(string eventName, Dictionary<string, object> properties) {
		// A null dictionary selects the Appsee overload without properties. A non-null one, even
		// if empty, is passed through.
		if (properties != null) {
			Appsee.AddEvent(eventName, properties);
		} else {
			Appsee.AddEvent(eventName);
		}
	}
	
	/**
	 * game event setters
	 */
	
	private void SetBasicParams(GameEvent ddnaEvent) {
        // Until PersistentObject is found, events are recorded without balances or client version,
        // because the user preferences may not be loaded yet.
        if (!isPersitentObjectLoaded) {
			return;
		}
		// Hard and soft balances are cast to int, which truncates any fraction. Energy comes from
		// DailyChallengeController.
		ddnaEvent.AddParam(
			"userLevel", UserPreferences.UserRank
		).AddParam(
			"userXP", UserPreferences.XpCount
		).AddParam(
			"eagleBalance", (int)UserPreferences.HardCurrency
		).AddParam(
			"goldBalance", (int)UserPreferences.SoftCurrency
		).AddParam(
			"energyBalance", DailyChallengeController.GetCurrentEnergy()
		).AddParam(
			"clientVersion", _clientVersion
		);
	}
	
	private GameEvent SetTransactionParams(GameEvent ddnaEvent, string transactionName, string transactionType, Product productsReceived, Product productsSpent) {
		// Returns the same event for chaining. The callers in this class ignore the return value.
		ddnaEvent.AddParam("transactionName", transactionName).AddParam("transactionType", transactionType).AddParam("productsReceived", productsReceived).AddParam("productsSpent", productsSpent);
		return ddnaEvent;
	}
	
	private GameEvent SetMissionParams(GameEvent ddnaEvent) {
		// Copies every mission key into the event. The dictionary is rebuilt on each call, so it
		// reflects the mission and weapons at that moment.
		Dictionary<string, object> properties = GetMissionParamsDict();
		foreach (var p in properties) {
			ddnaEvent.AddParam(p.Key, p.Value);
		}
		return ddnaEvent;
	}
	
	/// <summary>
	/// Public overload that lets callers attach the same mission context to an engagement request
	/// before sending it.
	/// </summary>
	public Engagement SetMissionParams(Engagement ddnaEngagement) {
		Dictionary<string, object> properties = GetMissionParamsDict();
		foreach (var p in properties) {
			ddnaEngagement.AddParam(p.Key, p.Value);
		}
		return ddnaEngagement;
	}
	
	/// <summary>
	/// Gets the current mission parameters and puts then into the dictionary for future use in events
	/// </summary>
	/// object description:
	/// All primary missions EXCEPT story. Remember, there are several difference all over the game, so be careful.
    /// Primary missions can be of several "challengeTypes", we distinguish them by the index, 
    /// so we exactly know level number. The same about special ops, boss and survival missions
	/// 1. for primary missions: 
	/// At Main CampaignScreen there are 3 buttons: Story, Challenge and Arena.
	/// We distinguish only "Challenge" main mission, other btns are not a missions and are not considered here.
	private Dictionary<string, object> GetMissionParamsDict() {
		// Requires a current mission with a mission scene, since both are read without null
		// checks.
		ChallengeMission mission = ChallengeBalance.instance.currentMission;
		WeaponItem weapon1 = EquipmentManager.Instance.GetSecondaryWeapon();
		WeaponItem weapon2 = EquipmentManager.Instance.GetPrimaryWeapon();
		// The more powerful of the two equipped weapons is reported, and the secondary wins a tie:
		// secondary 40 and primary 55 give the primary, 40 and 40 give the secondary. If neither
		// exists, UNDEFINED and −1 are sent.
		if (weapon2 != null && (weapon1 == null || weapon2.WeaponPower > weapon1.WeaponPower)) {
			weapon1 = weapon2;
		}
		Dictionary<string, object> properties = new Dictionary<string, object> {
			{ "missionID", mission.missionScene.UniqueKey},
			{ "missionIndex", mission.missionIndex},
			{ "missionName", mission.MissionName},
			{ "missionType", mission.MissionTypeName},
			{ "recommendedWeaponPower", mission.RecommendedWeaponPower },
			{ "currentWeaponName", weapon1 != null ? weapon1.gearName : "UNDEFINED" },
			{ "currentWeaponPower", weapon1 != null ? weapon1.WeaponPower : -1},
			{ "currentWeaponMaxPower", weapon1 != null ? weapon1.MaxWeaponPower : -1},
			{ "gameControlsType", GetGameControlsType(UserPreferences.currentControlsType) },
			{ "missionWorld", mission.missionSet != null ? mission.missionSet.missionSetName : "NOT_APPLICABLE"},
			{ "isTutorial", !TutorialManager.TutorialPassed()}
		};
		// Adds type-specific duplicates of the ID, index and name so each mission type can be
		// filtered on its own keys. Pvp has no index key. Shooting range replaces the generic type
		// with PVP_POINTS or PVP_TIME and drops the recommended power. Unknown types keep only the
		// common keys.
		switch (mission.missionType) {
			case ChallengeMission.Type.survival:
				properties.Add("missionSurvivalID", mission.missionScene.UniqueKey);
				properties.Add("missionSurvivalIndex", mission.missionIndex);
				properties.Add("missionSurvivalName", mission.MissionName);
				break;
			case ChallengeMission.Type.weaponTrial:
				properties.Add("missionWeaponTrialID", mission.missionScene.UniqueKey);
				properties.Add("missionWeaponTrialIndex", mission.missionIndex);
				properties.Add("missionWeaponTrialName", mission.MissionName);
				break;
			case ChallengeMission.Type.primary:
				properties.Add("missionPrimaryID", mission.missionScene.UniqueKey);
				properties.Add("missionPrimaryIndex", mission.missionIndex);
				properties.Add("missionPrimaryName", mission.MissionName);
				break;
			case ChallengeMission.Type.specOp:
				properties.Add("missionSpecopsID", mission.missionScene.UniqueKey);
				properties.Add("missionSpecopsIndex", mission.missionIndex);
				properties.Add("missionSpecopsName", mission.MissionName);
				break;
			case ChallengeMission.Type.boss:
				properties.Add("missionBossID", mission.missionScene.UniqueKey);
				properties.Add("missionBossIndex", mission.missionIndex);
				properties.Add("missionBossName", mission.MissionName);
				break;
			case ChallengeMission.Type.sniper:
				properties.Add("missionSniperID", mission.missionScene.UniqueKey);
				properties.Add("missionSniperIndex", mission.missionIndex);
				properties.Add("missionSniperName", mission.MissionName);
				break;
			case ChallengeMission.Type.pvp:
				properties.Add("missionPvpID", mission.missionScene.UniqueKey);
				properties.Add("missionPvpName", mission.MissionName);
				break;
			case ChallengeMission.Type.shootingRange:
				properties.Remove("recommendedWeaponPower");
				properties["missionType"] = (mission.missionScene as ShootingRangeMissionScene).missionType == ShootingRangeMissionScene.ShootingRangeMissionType.byPoints ?
					"PVP_POINTS" : "PVP_TIME";
				break;
			default:
				DDebug.LogError("Trying to report unsupported mission type.", LogTags.defaultTag);
				break;
		}
		return properties;
	}
	
	/// <summary>
	/// Looks the name up among the weapons not bought yet. It returns null when the manager is
	/// missing, when nothing is left for sale, when no gear matches, or when the match is not a
	/// WeaponItem.
	/// </summary>
	private static WeaponItem GetWeaponForSpecialOffer(string weaponName) {
		if (EquipmentManager.Instance == null) {
			return null;
		}
		List<GearItem> availableGearForSale = EquipmentManager.Instance.GetWeaponsNotBoughtYet();
		if (availableGearForSale.Count == 0) {
			return null;
		}
		for (int i = 0; i < availableGearForSale.Count; i++) {
			if (availableGearForSale[i].gearName == weaponName) {
				return availableGearForSale[i] as WeaponItem;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Picks a special offer weapon by mode. It returns null for a mode other than the two handled,
	/// when no candidate exists, or when no affordable one exists in mostExpensiveAffordable mode.
	/// </summary>
	private static WeaponItem GetWeaponForSpecialOffer(int promoPercentage, string currencyName, string mode) {
		if (EquipmentManager.Instance == null) {
			return null;
		}
		// An empty currency name allows both currencies. "GOLD" allows only soft-priced weapons,
		// and any other name only hard-priced ones, so "" gives (true, true), "GOLD" gives (true,
		// false) and "EAGLES" gives (false, true).
		bool isAnyCurrency = String.IsNullOrEmpty(currencyName);
		bool isCurrencySoft = IsCurrencyTypeSoft(currencyName);
		List<GearItem> betterThanTheBoughtGear = EquipmentManager.Instance.GetWeaponsBetterThanUserOwns(isAnyCurrency || isCurrencySoft, isAnyCurrency || !isCurrencySoft);
		// When no weapon is better than the owned ones, every weapon not bought yet becomes a
		// candidate. Only when that list is empty too is there no offer.
		if (betterThanTheBoughtGear.Count == 0) { //then Special offer should be computed among not bought ones
			betterThanTheBoughtGear = EquipmentManager.Instance.GetWeaponsNotBoughtYet();
			if (betterThanTheBoughtGear.Count == 0) { //then no special offer can appear currently
				return null;
			}
		}
		
		float hardCurrency = UserPreferences.HardCurrency;
		float softCurrency = UserPreferences.SoftCurrency;
		
		int count = betterThanTheBoughtGear.Count;
		int promoPrice;
		GearItem thisGear;
		// Sorting ascending means the first collected entry is the cheapest candidate.
		if (mode == "cheapestNotAffordable") {
			betterThanTheBoughtGear.Sort(SortByPriceAscending);
			//going from cheapest weapon to the most expensive one collecting the ones user can't afford
			List<GearItem> softCurrencyAffordableGears = new List<GearItem>();
			// In this mode both lists hold weapons whose promo price is above the matching
			// balance, split by the currency the weapon is sold in.
			List<GearItem> hardCurrencyAffordableGears = new List<GearItem>();
			for (int i = 0; i < count; i++) {
				thisGear = betterThanTheBoughtGear[i];
				// Locked weapons, pistols and sniper rifles are never offered from these lists.
				if (!thisGear.AvailableInArsenal) { //don't show not unlocked weapons in the special offer
					continue;
				}
				if (thisGear.category == GearItem.GearItemCategory.PISTOL || thisGear.category == GearItem.GearItemCategory.SNIPER_RIFLE) {
					continue;
				}
				// The cast truncates, so price 999 at 85 percent gives 849.15, which becomes 849.
				promoPrice = (int)(thisGear.Price * (promoPercentage / 100f));
				if (thisGear.CurrencyTypeIsSoft && promoPrice > softCurrency) {
					if (isAnyCurrency || isCurrencySoft) {
						softCurrencyAffordableGears.Add(thisGear);
					}
				}
				if (!thisGear.CurrencyTypeIsSoft && promoPrice > hardCurrency) {
					if (isAnyCurrency || !isCurrencySoft) {
						hardCurrencyAffordableGears.Add(thisGear);
					}
				}
			}
			//If there is no such weapon at all we take the most expensive weapon
			if (softCurrencyAffordableGears.Count == 0 && hardCurrencyAffordableGears.Count == 0) {
				for (int i = count - 1; i > -1; i--) {
					if (betterThanTheBoughtGear[i].AvailableInArsenal) {
						return betterThanTheBoughtGear[i] as WeaponItem;
					}
				}
			}
			if (isAnyCurrency || isCurrencySoft) { //take the cheapest one of the WeaponItem which user can't afford
				// The preferred currency's list comes first and element 0 is taken, which gives
				// its cheapest entry, or the other list's cheapest when the first is empty. With a
				// single requested currency the other list stays empty, since only matching
				// weapons were added.
				return softCurrencyAffordableGears.Concat(hardCurrencyAffordableGears).ToList()[0] as WeaponItem;
			} else { //take the cheapest one of the WeaponItem which user can't afford
				return hardCurrencyAffordableGears.Concat(softCurrencyAffordableGears).ToList()[0] as WeaponItem;
			}
		} else if (mode == "mostExpensiveAffordable") {
			// Sorting descending means the first collected entry is the most expensive affordable
			// candidate.
			betterThanTheBoughtGear.Sort(SortByPriceDescending);
			//going from the most expensive weapon to the cheapest one checking if user can afford
			List<GearItem> softCurrencyAffordableGears = new List<GearItem>();
			List<GearItem> hardCurrencyAffordableGears = new List<GearItem>();
			for (int i = 0; i < count; i++) {
				thisGear = betterThanTheBoughtGear[i];
				if (!thisGear.AvailableInArsenal) { //don't show not unlocked weapons in the special offer
					continue;
				}
				if (thisGear.category == GearItem.GearItemCategory.PISTOL || thisGear.category == GearItem.GearItemCategory.SNIPER_RIFLE) {
					continue;
				}
				promoPrice = (int)(thisGear.Price * (promoPercentage / 100f));
				// A weapon qualifies when its promo price is at or below the balance of its own
				// currency. A 1000 price at 50 percent needs a balance of 500 or more.
				if (thisGear.CurrencyTypeIsSoft && promoPrice <= softCurrency) {
					if (isAnyCurrency || isCurrencySoft) {
						softCurrencyAffordableGears.Add(thisGear);
					}
				}
				if (!thisGear.CurrencyTypeIsSoft && promoPrice <= hardCurrency) {
					if (isAnyCurrency || !isCurrencySoft) {
						hardCurrencyAffordableGears.Add(thisGear);
					}
				}
			}
			//If there is no affordable weapon at all there is no offer
			if (softCurrencyAffordableGears.Count == 0 && hardCurrencyAffordableGears.Count == 0) {
				// Unlike the other mode, this one has no fallback and returns no weapon.
				return null;
			}
			if (isAnyCurrency || isCurrencySoft) { //take the most expensive one of the WeaponItem which user can afford
				return softCurrencyAffordableGears.Concat(hardCurrencyAffordableGears).ToList()[0] as WeaponItem;
			} else { //take the most expensive one of the WeaponItem which user can afford
				return hardCurrencyAffordableGears.Concat(softCurrencyAffordableGears).ToList()[0] as WeaponItem;
			}
		}
		return null;
	}
	
	#region Engage methods
	
	/// <summary>
	/// Shows an IAP offer. Without a base product, the single promoted product is shown. With one,
	/// the base product and the promo product are shown side by side. Every path, including a
	/// missing product, calls onFinish.
	/// </summary>
	private void SetIAPPromo(DeltaEngageParams deltaParams, ImageMessage imgMessage, Action onFinish = null) {
		if (onFinish == null) {
			onFinish = () => {};
		}
		PMProductInfo product = PMPurchaseController.Instance.GetProductInfoForID(deltaParams.productID);
		if (product == null) {
			DDebug.LogError("product with ID \"" + deltaParams.productID + "\" is not available for some reason", LogTags.defaultTag);
			onFinish();
			return;
		}
		// An empty baseProductID means a plain product offer without a comparison product.
		if (String.IsNullOrEmpty(deltaParams.baseProductID)) {
			if (imgMessage != null) {
				PopupLoader.Instance.GetPopup<ImageMessagePopup>((imagePopup) => {
			    	imagePopup.Show(imgMessage, product, deltaParams.duration, false, false);
			    	onFinish();
			    }); 
			} else {
				PopupLoader.Instance.GetPopup<SpecialOfferPopup>((specialOffer) => {
					specialOffer.Show(product, deltaParams.messageHead, deltaParams.duration);
					onFinish();
				}); 
			}
		} else { //if IAP promo is a promotion of super IAP
			// The base product must also exist. Otherwise the offer is dropped with an error log
			// and onFinish runs.
			PMProductInfo baseProduct = PMPurchaseController.Instance.GetProductInfoForID(deltaParams.baseProductID);
			if (baseProduct == null) {
				DDebug.LogError("product with ID \"" + deltaParams.baseProductID + "\" is not available for some reason", LogTags.defaultTag);
				onFinish();
				return;
			}
			if (imgMessage != null) {
				PopupLoader.Instance.GetPopup<ImageMessagePopup>((imagePopup) => {
			    	imagePopup.Show(imgMessage, baseProduct, product, deltaParams.duration);
			    	onFinish();
			    }); 
			} else if (product.TradableGoods.Goods.Gears[0] is WeaponItem && (product.TradableGoods.Goods.Gears[0] as WeaponItem).gearName == "AK 47" && deltaParams.duration > 0) {
				PopupLoader.Instance.GetPopup<PromotionPopup>(promotion => {
					promotion.Show (baseProduct, product, deltaParams.duration);
					onFinish();
				});
			} else {
				PopupLoader.Instance.GetPopup<SpecialOfferPopup>((specialOffer) => {
					specialOffer.Show(baseProduct, product, deltaParams.messageHead, deltaParams.duration);
					onFinish();
				});
			}
		}
	}
	
	/// <summary>
	/// Looks up keys for levels 1 to maxUpgradeLevels and applies only those present. For example,
	/// "weaponUpgradeTimeForLevel3" sets the weapon delivery time for level 3.
	/// </summary>
	private void ChangeUpgradeDeliveryTimes(Dictionary<string, object> deltaParams, int maxUpgradeLevels) {
		for (int i = 1; i <= maxUpgradeLevels; i++) {
			if (deltaParams.ContainsKey("weaponUpgradeTimeForLevel" + i)) {
				DailyChallengeController.SetUpgradeDeliveryTimeForWeapon(i, Convert.ToInt32(deltaParams["weaponUpgradeTimeForLevel" + i]));
			}
			if (deltaParams.ContainsKey("powerupUpgradeTimeForLevel" + i)) {
				DailyChallengeController.SetUpgradeDeliveryTimeForPowerup(i, Convert.ToInt32(deltaParams["powerupUpgradeTimeForLevel" + i]));
			}
		}
	}
	
	/// <summary>
	/// Applies per-level upgrade price coefficients, then per-weapon prices, currencies and promos.
	/// Coefficients arrive as percentages, so 120 becomes 1.2.
	/// </summary>
	private void ChangeWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(DeltaEngageParams parameters, int maxUpgradeLevels) {
		Dictionary<string, object> deltaParams = parameters.value;
		bool isUpgradePriceChanged = false;
		for (int i = 1; i <= maxUpgradeLevels; i++) {
			if (deltaParams.ContainsKey("weaponUpgradePricePercentLevel" + i)) {
				UserPreferences.SetWeaponUpgradePriceCoefficient(i, Convert.ToInt32(deltaParams["weaponUpgradePricePercentLevel" + i]) / 100f);
				isUpgradePriceChanged = true;
			}
		}
		if (EquipmentManager.Instance != null) {
			string prefixForPrice = "weaponPriceFor_";
			string prefixForIsSoft = "isWeaponCurrencySoft_";
			int firstDashIndex;
			string weaponPrefix;
			List<WeaponItem> allWeapons = EquipmentManager.Instance.GetAllAvailableWeapons();
			WeaponItem weapon;
			for (int i = allWeapons.Count - 1; i > -1; i--) {
				weapon = allWeapons[i];
				// Weapons are matched by the part of itemKey before the first dash, so "abc-2"
				// uses the keys "weaponPriceFor_abc" and "isWeaponCurrencySoft_abc". All weapons
				// sharing that prefix get the same values.
				firstDashIndex = weapon.itemKey.IndexOf("-");
				weaponPrefix = firstDashIndex < 0 ? weapon.itemKey : weapon.itemKey.Substring(0, firstDashIndex);
				// Upgrade prices are recomputed only when at least one coefficient was changed
				// above.
				if (isUpgradePriceChanged) {
					weapon.UpdateUpgradesPrices();
				}
				if (deltaParams.ContainsKey(prefixForPrice + weaponPrefix)) {
					weapon.Price = Convert.ToInt32(deltaParams[prefixForPrice + weaponPrefix]);
				}
				if (deltaParams.ContainsKey(prefixForIsSoft + weaponPrefix)) {
					// The cast requires a boolean value in the response, and any other type throws
					// InvalidCastException.
					weapon.CurrencyTypeIsSoft = (bool)deltaParams[prefixForIsSoft + weaponPrefix];
				}
				// A promo is set only for the weapon whose gearName matches and only with a
				// percentage of zero or more.
				if (!String.IsNullOrEmpty(parameters.gearName) && weapon.gearName == parameters.gearName) {
					if (parameters.promoPercentage >= 0) {
						WeaponArsenalPromoManager.SetWeaponPromo(weapon, parameters.promoPercentage);
					}
				}
			}
		} else {
			DDebug.LogError("Cant set weapon prices from DDNA as weapons are not available yet.", LogTags.defaultTag);
		}
	}
	
	/// <summary>
	/// Overrides the currency contents of IAP products. Each product is keyed by the part of its ID
	/// after the last dot, so "a.b.pack1" reads "pack1Gold" and "pack1Eagles".
	/// </summary>
	private void ChangeIAPsContent(Dictionary<string, object> deltaParams) {
		string goldPostfix = "Gold";
		string eaglesPostfix = "Eagles";
		foreach (PMProductInfo productInfo in PMPurchaseController.Instance.GetAllDefinedProducts()) {
			string productPrefix = productInfo.productID;
			int dotIndex = productPrefix.LastIndexOf(".");
			// IDs without a dot use the fixed prefix, so they only match keys built on that text.
			if (dotIndex < 0) {
				productPrefix = "cantGetParamPrefix";
			} else {
				productPrefix = productPrefix.Substring(dotIndex + 1);
			}
			if (deltaParams.ContainsKey(productPrefix + goldPostfix)) {
				productInfo.SaveGoodsSoftCurrency(Convert.ToInt32(deltaParams[productPrefix + goldPostfix]));
			}
			if (deltaParams.ContainsKey(productPrefix + eaglesPostfix)) {
				productInfo.SaveGoodsHardCurrency(Convert.ToInt32(deltaParams[productPrefix + eaglesPostfix]));
			}
		}
	}
	
	/// <summary>
	/// Loaded from PersistentAssets on the first SetGameConfig and reused on later calls.
	/// </summary>
	private AllChallengeMissions allWorldsMissions;
	/// <summary>
	/// Applies a GAME_CONFIG response. It sets mission values per world, then each scalar setting
	/// whose parsed value is not negative and each flag that was present, then weapons, delivery
	/// times and IAP contents, and finally saves ObscuredPrefs.
	/// </summary>
	private void SetGameConfig(DeltaEngageParams parameters) {
		if (allWorldsMissions == null) {
			allWorldsMissions = PersistentAssets.instance.allWorldsMissions;
		}
		if (allWorldsMissions != null) {
			int missionSetsCount = allWorldsMissions.missionSets.Count;
			for (int i = 0; i < missionSetsCount; i++) {
				var missionSet = allWorldsMissions.missionSets[i];
					// The world name is lower-cased to build keys, so a world called "Desert"
					// reads keys such as "desertRegular3XP".
					string worldName = missionSet.missionSetName.ToLower();
					ChangeMissionsConfig(missionSet.specOps, parameters.value, worldName, "Spec");
					ChangeMissionsConfig(missionSet.missions, parameters.value, worldName, "Regular");
					ChangeMissionsConfig(missionSet.survival, parameters.value, worldName, "Survival");
					ChangeMissionsConfig(missionSet.boss, parameters.value, worldName, "Boss");
					// The survival list is visited a second time under the "Challenge" key prefix,
					// so the same missions can also take values from Challenge keys.
					ChangeMissionsConfig(missionSet.survival, parameters.value, worldName, "Challenge");
			}
		} else {
			DDebug.LogError("AllChallengeMissions not set! Delta DNA willnot perform configuration of the missions", LogTags.deltaDna);
		}

		// Zero is ignored here as well as negative values, unlike the settings below, which accept
		// zero.
		if (parameters.oneEnergyRefillTimeInMins > 0) {
			DailyChallengeController.SetOneEnergyRefillTime(parameters.oneEnergyRefillTimeInMins);
		}
		
		// This value was already divided by 100 in ParseParameters, so a parameter of 150 gives
		// 1.5.
		if (parameters.numEaglesForUpgradeDeliveryMinute >= 0) {
			DailyChallengeController.NumEaglesForUpgradeDeliveryMinute = parameters.numEaglesForUpgradeDeliveryMinute;
		}
		
		if (parameters.energyRefillPrice >= 0) {
			DailyChallengeController.refillPrice = parameters.energyRefillPrice;
		}
		
		if (parameters.playerHealth >= 0) {
			UserPreferences.PlayerHP = parameters.playerHealth;
		}
		
		if (parameters.headshotBonus >= 0) {
			DailyChallengeController.headshotBonus = parameters.headshotBonus;
		}
		
		if (parameters.weaponTrialPromoPercentage >= 0) {
			UserPreferences.WeaponTrialPromoPercentage = parameters.weaponTrialPromoPercentage;
		}
		
		if (parameters.weaponTrialPromoDuration >= 0) {
			UserPreferences.WeaponTrialPromoDuration = parameters.weaponTrialPromoDuration;
		}
		
		if (parameters.videoForEnergyCooldown >= 0) {
			UserPreferences.VideoForEnergyCooldown = parameters.videoForEnergyCooldown;
		}
		
		if (parameters.fbShareEagles >= 0) {
			UserPreferences.FacebookShareEaglesAmount = parameters.fbShareEagles;
		}
		
		if (parameters.basicCratePrice >= 0) {
			UserPreferences.BasicCratePrice = parameters.basicCratePrice;
		}
		
		if (parameters.specialCratePrice >= 0) {
			UserPreferences.SpecialCratePrice = parameters.specialCratePrice;
		}
		
		if (parameters.weaponCratePrice >= 0) {
			UserPreferences.WeaponCratePrice = parameters.weaponCratePrice;
		}

		if (parameters.allDailyTasksCompleted >= 0) {
			UserPreferences.DayCompletedReward = parameters.allDailyTasksCompleted;
		}

		if (parameters.weeklyReward >= 0) {
			UserPreferences.WeeklyReward = parameters.weeklyReward;
		}
		if (parameters.stashCoinsPercentage >= 0) {
			// The stash percentages are stored as fractions, so 25 becomes 0.25. The limits are
			// stored unchanged.
			UserPreferences.CoinsPercentage = parameters.stashCoinsPercentage / 100f;
		}
		if (parameters.stashEaglesChance >= 0) {
			UserPreferences.EaglesAddChance = parameters.stashEaglesChance / 100f;
		}
		if (parameters.stashBoostsChance >= 0) {
			UserPreferences.BoostsAddChance = parameters.stashBoostsChance / 100f;
		}
		if (parameters.stashCoinsMax >= 0) {
			UserPreferences.MaxCoinsPiggyBank = parameters.stashCoinsMax;
		}
		if (parameters.stashEaglesMax >= 0) {
			UserPreferences.MaxEaglesPiggyBank = parameters.stashEaglesMax;
		}
		if (parameters.stashBoostsMax >= 0) {
			UserPreferences.MaxBoostsPiggyBank = parameters.stashBoostsMax;
		}
        // The nullable flags are applied only when the response contained the key. A missing key
        // leaves the current preference as it is.
        if (parameters.showInterstitials != null)
        {
            UserPreferences.ShowInterstitials = parameters.showInterstitials.Value;
        }
        if (parameters.blockByTier != null)
        {
            UserPreferences.BlockSpecOpsAndBossByTier = parameters.blockByTier.Value;
        }
		if (parameters.piggyBankVisible != null)
		{
			UserPreferences.PiggyBankVisible = parameters.piggyBankVisible.Value;
		}
        
		// Upgrade prices and delivery times are read for levels 1 to 8.
		ChangeWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(parameters, 8);
		ChangeUpgradeDeliveryTimes(parameters.value, 8);
		ChangeIAPsContent(parameters.value);
		
		// Saves the preferences changed above so the remote config survives a restart.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
	}
	
	/// <summary>
	/// Each mission's value is looked up from the most specific key to the least: per mission, then
	/// per world and type, then game-wide by type. For world "desert", type "Boss" and the second
	/// mission, XP is read from "desertBoss2XP", then "desertBossXP", then "bossXP". TotalPower has
	/// only the per-mission key.
	/// </summary>
	private void ChangeMissionsConfig(List<ChallengeMission> missions, Dictionary<string, object> deltaParams, string worldName, string missionType) {
		ChallengeMission mission;
		string prefixWithIndex; //level index number
		string fullPrefix; //full param name
		// These keys have no index: the first of each pair is scoped to the world and type, and
		// the second to the lower-cased type alone.
		string pprefix = string.Join(string.Empty, new string[] { worldName, missionType, "XP" });
		string ppprefix = string.Join(string.Empty, new string[] { missionType.ToLower(), "XP" });
		string rprefix = string.Join(string.Empty, new string[] { worldName, missionType, "Reward" });
		string rrprefix = string.Join(string.Empty, new string[] { missionType.ToLower(), "Reward" });
		string aprefix = string.Join(string.Empty, new string[] { worldName, missionType, "AimingTime" });
		string aaprefix = string.Join(string.Empty, new string[] { missionType.ToLower(), "AimingTime" });
		// Key indices are 1-based and list indices are 0-based, hence the i + 1 below. Going
		// backwards changes nothing, because each mission is handled on its own.
		for (int i = missions.Count - 1; i > -1; i--) {
			// −1 marks a value that was not found. Because only positive values are applied below,
			// a value of 0 from the response is also ignored.
			int recommendedPower = -1;
			int xp = -1;
			int reward = -1;
			int aimingTimeFactor = -1;
				prefixWithIndex = (i + 1).ToString();
				// Per-mission key, for example "desertRegular3TotalPower" for the third regular
				// mission of world "desert".
				fullPrefix = string.Join(string.Empty, new string[] { worldName, missionType, prefixWithIndex, "TotalPower" });
				if (deltaParams.ContainsKey(fullPrefix)) {
					recommendedPower = Convert.ToInt32(deltaParams[fullPrefix]);
				}
				fullPrefix = string.Join(string.Empty, new string[] { worldName, missionType, prefixWithIndex, "XP" }); //for xp and reward we use both common variables (without prefixWithIndex part) separetly
				if (deltaParams.ContainsKey(fullPrefix)) {
					xp = Convert.ToInt32(deltaParams[fullPrefix]);
				} else if (deltaParams.ContainsKey(pprefix)) {
					xp = Convert.ToInt32(deltaParams[pprefix]);
				} else if (deltaParams.ContainsKey(ppprefix)) {
					xp = Convert.ToInt32(deltaParams[ppprefix]);
				} //else nothing
				fullPrefix = string.Join(string.Empty, new string[] { worldName, missionType, prefixWithIndex, "Reward" });
				if (deltaParams.ContainsKey(fullPrefix)) {
					reward = Convert.ToInt32(deltaParams[fullPrefix]);
				} else if (deltaParams.ContainsKey(rprefix)) {
					reward = Convert.ToInt32(deltaParams[rprefix]);
				} else if (deltaParams.ContainsKey(rrprefix)) {
					reward = Convert.ToInt32(deltaParams[rrprefix]);
				} //else nothing
				fullPrefix = string.Join(string.Empty, new string[] { worldName, missionType, prefixWithIndex, "AimingTime" });
				if (deltaParams.ContainsKey(fullPrefix)) {
					aimingTimeFactor = Convert.ToInt32(deltaParams[fullPrefix]);
				} else if (deltaParams.ContainsKey(aprefix)) {
					aimingTimeFactor = Convert.ToInt32(deltaParams[aprefix]);
				} else if (deltaParams.ContainsKey(aaprefix)) {
					aimingTimeFactor = Convert.ToInt32(deltaParams[aaprefix]);
				} //else nothing
			mission = missions[i];
			ChallengeMission.Type prevType = mission.missionType;
			// Only the "Challenge" pass changes the type, and only for survival missions. The
			// original type is kept in prevType and put back below, so after this loop every
			// mission has the same type it had before.
			if (missionType == "Challenge" && mission.missionType == ChallengeMission.Type.survival) { //for debug work with DDNA we have to change challenge missions type into weaponTrial because 1) Challenge mission Type doesn't exist and 2) it works in all the same way
				mission.missionType = ChallengeMission.Type.weaponTrial;
			}
			if (recommendedPower > 0) {
				mission.RecommendedWeaponPower = recommendedPower;
			}
			if (xp > 0) {
				mission.XPReward = xp;
			}
			if (reward > 0) {
				mission.MainReward = reward;
			}
			// The aiming time arrives as a percentage, so 150 becomes a factor of 1.5.
			if (aimingTimeFactor > 0) {
				mission.SetAimingTimeFactor(aimingTimeFactor / 100f);
			}
			// Restores the type that was swapped above. Without this, every survival mission
			// touched by the "Challenge" pass would stay a weaponTrial mission for the rest of the
			// session.
			if (prevType != mission.missionType) {
				mission.missionType = prevType;
			}
		}
	}
	
	#endregion
	
	/// <summary>
	/// Converts a result into the upper-case text used in events. An unlisted value gives the
	/// fallback text.
	/// </summary>
	private string ActionResult2String(ActionResult result) {
		switch (result) {
			case ActionResult.success:
				return "SUCCESS";
			case ActionResult.failed:
				return "FAILED";
			case ActionResult.canceled:
				return "CANCELED";
			case ActionResult.notTaken:
				return "NOT_TAKEN";
			case ActionResult.later:
				return "LATER";
			default:
				return "ACTION RESULT TYPE NOT FOUND";
		}
	}
	
	/// <summary>
	/// Only GYRO and SWIPE have names. Any other control type is sent as NOT_DEFINED.
	/// </summary>
	private string GetGameControlsType(ControlsType type) {
		switch (type) {
			case ControlsType.GYRO:
				return "GYRO";
			case ControlsType.SWIPE:
				return "SWIPE";
			default:
				return "NOT_DEFINED";
		}
	}
	
	/// <summary>
	/// The first matching check wins, and GearItem is tested after WeaponItem, GearItemUpgrade and
	/// PowerupItem. An object that passes none of them, null included, gives UNDEFINED.
	/// </summary>
	private string GetItemCategory(System.Object item) {
		if (item is WeaponItem) {
			return "WEAPON";
		} else if (item is GearItemUpgrade) {
			return "UPGRADE";
		} else if (item is PowerupItem) {
			return "POWERUP";
		} else if (item is GearItem) {
			return "BOOST";
		} else {
			return "UNDEFINED";
		}
	}
	
	/// <summary>
	/// Adds the mission type prefix and capitalises the first letter of the event name:
	/// shootingRange with "missionStarted" gives "pvpMissionStarted". Other types get the name
	/// unchanged. The event name must not be empty.
	/// </summary>
	private string GetMissionEvenetName(ChallengeMission.Type missionType, string eventName) {
		string missionTypePrefix = GetMissionTypePrefix(missionType);
		if (string.IsNullOrEmpty(missionTypePrefix)) {
			return eventName;
		} else {
			return missionTypePrefix + char.ToUpper(eventName.First()) + eventName.Substring(1);
		}
	}
	
	/// <summary>
	/// For now only returns `PVP` for shooting range gameplay type mission
	/// </summary>
	/// <returns>The mission type prefix.</returns>
	/// <param name="missionType">Mission type.</param>
	private string GetMissionTypePrefix(ChallengeMission.Type missionType) {
		// Only shooting range missions have a prefix. Every other type returns an empty string.
		switch (missionType) {
			case ChallengeMission.Type.shootingRange:
				return "pvp";
			default:
				return string.Empty;
		}
	}
	
	private Dictionary<string, object> GameEvent2Dictionary(GameEvent gameEvent) {
		// Extracts the parameter dictionary from the event, which is used as Appsee properties and
		// to read back the missionName for Google Analytics labels.
		return gameEvent.AsDictionary()["eventParams"] as Dictionary<string, object>;
	}
	
	private bool AreFXSoundsON() {
		// Returns true for any stored value other than 1, including the default 0 when the key was
		// never saved.
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("soundMuteKey", 0) == 1 ? false : true; //1 means "is muted"
	}
	
	private int GetSwipeSensitivity() {
		// The sensitivity is sent as a truncated percentage, so 0.756 becomes 75.
		return (int)(UserPreferences.SwipeSensitivity * 100);
	}
	
	/// <summary>
	/// These states are sent by name through ToString in OnBundle.
	/// </summary>
	public enum BundleEvent
	{
		STATS,
		LOAD_LOCAL,
		LOAD_REMOTE,
		ERROR
	}
	
	/// <summary>
	/// Used by List.Sort in cheapestNotAffordable mode so that the cheapest weapon comes first.
	/// </summary>
	private static int SortByPriceAscending(GearItem a, GearItem b) {
		return a.Price < b.Price ? -1 : 1;
	}
	
	/// <summary>
	/// Used in mostExpensiveAffordable mode so that the most expensive weapon comes first.
	/// </summary>
	private static int SortByPriceDescending(GearItem a, GearItem b) {
		return a.Price > b.Price ? -1 : 1;
	}

	/// <summary>
	/// Returns null for a null response, for missing JSON, or for JSON without "parameters".
	/// Otherwise it copies the cached flag, status code, heading, message and image presence, and
	/// parses the parameters only when parse is true.
	/// </summary>
	private static DeltaEngageParams GetEngageParams(Engagement responseEngagement, bool parse = true) {
		if (responseEngagement == null) {
			return null;
		}
		Dictionary<string, object> ejson = responseEngagement.JSON;
		
		DeltaEngageParams returns = null;
		if (ejson != null && ejson.ContainsKey("parameters")) {
			// isCachedResponse is read only when present, and the cast requires it to be a
			// boolean.
			bool isCached = ejson.ContainsKey("isCachedResponse") && (bool)ejson["isCachedResponse"];
			Dictionary<string, object> eParamsDict = (Dictionary<string, object>)ejson["parameters"];
			returns = new DeltaEngageParams(eParamsDict, isCached, responseEngagement);
			
			if (ejson.ContainsKey("statusCode")) {
				returns.statusCode = (string)ejson["statusCode"];
			}
			// A non-empty status code is logged as an error. The parameters are still returned and
			// processed.
			if (!string.IsNullOrEmpty(returns.statusCode)) {
				DDebug.LogError("Engage response with error: " + returns.statusCode, LogTags.deltaDna);
			}
			if (ejson.ContainsKey("heading")) {
				returns.messageHead = (string)ejson["heading"];
			}
			if (ejson.ContainsKey("message")) {
				returns.messageBody = (string)ejson["message"];
			}
			if (ejson.ContainsKey("image")) {
				returns.isImage = true;
			}
			if (parse) {
				ParseParameters(eParamsDict, returns);
			}
		}
		return returns;
	}
	
	/// <summary>
	/// Each field is set only when its key is present, so missing keys keep DeltaDNA's defaults.
	/// Numbers go through Convert.ToInt32, while strings and flags are cast directly and throw if
	/// the response uses another type.
	/// </summary>
	private static void ParseParameters(Dictionary<string, object> paramsDict, DeltaEngageParams eParams) {
		///parameters intended:
		///"engageAction" -> "SPECIAL_OFFER" or "GAME_CONFIG"
		///"duration" -> -1
		///"promoPercentage" -> 10
		///"gearName" -> "G3A3"
		///"mode" -> "cheapestNotAffordable"(or "mostExpensiveAffordable")
		if (paramsDict.ContainsKey("engageAction")) {
			eParams.engageAction = (string)paramsDict["engageAction"];
		}
		if (paramsDict.ContainsKey("engageShowPopup")) {
			eParams.engageShowPopup = GameAnalytics.GetInfoPopupType((string)paramsDict["engageShowPopup"]);
		}
		///GAME_CONFIG
		if (paramsDict.ContainsKey("energyTime")) {
			eParams.oneEnergyRefillTimeInMins = Convert.ToInt32(paramsDict["energyTime"]);
		}
		if (paramsDict.ContainsKey("energyRefillPrice")) {
			eParams.energyRefillPrice = Convert.ToInt32(paramsDict["energyRefillPrice"]);
		}
		if (paramsDict.ContainsKey("playerHealth")) {
			eParams.playerHealth = Convert.ToInt32(paramsDict["playerHealth"]);
		}
		if (paramsDict.ContainsKey("weaponTrialPromoPercentage")) {
			eParams.weaponTrialPromoPercentage = Convert.ToInt32(paramsDict["weaponTrialPromoPercentage"]);
		}
		if (paramsDict.ContainsKey("weaponTrialPromoDuration")) {
			eParams.weaponTrialPromoDuration = Convert.ToInt32(paramsDict["weaponTrialPromoDuration"]);
		}
		if (paramsDict.ContainsKey("headshotBonus")) {
			eParams.headshotBonus = Convert.ToInt32(paramsDict["headshotBonus"]);
		}
		if (paramsDict.ContainsKey("numEaglesForUpgradeDeliveryMinute")) {
			// The response sends hundredths, so 150 becomes 1.5 eagles per minute.
			eParams.numEaglesForUpgradeDeliveryMinute = Convert.ToInt32(paramsDict["numEaglesForUpgradeDeliveryMinute"]) / 100f;
		}
		///SPECIAL_OFFER
		if (paramsDict.ContainsKey("promoPercentage")) {
			eParams.promoPercentage = Convert.ToInt32(paramsDict["promoPercentage"]);
		}
		if (paramsDict.ContainsKey("mode")) {
			eParams.mode = (string)paramsDict["mode"];
		}
		if (paramsDict.ContainsKey("gearName")) {
			eParams.gearName = (string)paramsDict["gearName"];
		}
		///SPECIAL_OFFER_IAP
		if (paramsDict.ContainsKey("baseProductID")) {
			eParams.baseProductID = (string)paramsDict["baseProductID"];
		}
		if (paramsDict.ContainsKey("productID")) {
			eParams.productID = (string)paramsDict["productID"];
		}
		if (paramsDict.ContainsKey("duration")) {
			eParams.duration = Convert.ToInt32(paramsDict["duration"]);
		}
		///CURRENCY_BONUS
		if (paramsDict.ContainsKey("virtualCurrencyName")) {
			eParams.currencyName = (string)paramsDict["virtualCurrencyName"];
		}
		if (paramsDict.ContainsKey("virtualCurrencyAmount")) {
			eParams.currencyAmount = Convert.ToInt32(paramsDict["virtualCurrencyAmount"]);
		}
		///MESSAGE_POPUP
		if (paramsDict.ContainsKey("confirmBtnLabel")) {
			eParams.confirmBtnLabel = (string)paramsDict["confirmBtnLabel"];
		}
		if (paramsDict.ContainsKey("cancelBtnLabel")) { //If not null then another button appears
			eParams.cancelBtnLabel = (string)paramsDict["cancelBtnLabel"];
		}
		if (paramsDict.ContainsKey("messagePopupOnConfirmView")) {
			eParams.messagePopupOnConfirmView = (string)paramsDict["messagePopupOnConfirmView"];
		}
		if (paramsDict.ContainsKey("messagePopupOnConfirmHideDelay")) {
			// Hundredths again, so 250 becomes a delay of 2.5.
			eParams.messagePopupOnConfirmHideDelay = Convert.ToInt32(paramsDict["messagePopupOnConfirmHideDelay"]) / 100f;
		}
		if (paramsDict.ContainsKey("videoForEnergyCooldown")) {
			eParams.videoForEnergyCooldown = Convert.ToInt32(paramsDict["videoForEnergyCooldown"]);
		}
		if (paramsDict.ContainsKey("fbShareEagles")) {
			eParams.fbShareEagles = Convert.ToInt32(paramsDict["fbShareEagles"]);
		}
		if (paramsDict.ContainsKey("showInterstitials")) {
			eParams.showInterstitials = (bool)paramsDict["showInterstitials"];
		}
        if (paramsDict.ContainsKey("blockByTier"))
        {
            eParams.blockByTier = (bool)paramsDict["blockByTier"];
        }
		if (paramsDict.ContainsKey("basicCratePrice"))
		{
			eParams.basicCratePrice = Convert.ToInt32(paramsDict["basicCratePrice"]);
		}
		if (paramsDict.ContainsKey("specialCratePrice"))
		{
			eParams.specialCratePrice = Convert.ToInt32(paramsDict["specialCratePrice"]);
		}
		if (paramsDict.ContainsKey("weaponCratePrice"))
		{
			eParams.weaponCratePrice = Convert.ToInt32(paramsDict["weaponCratePrice"]);
		}
		// The response key names differ from the field names: tasksDailyPrize fills
		// allDailyTasksCompleted, and the stash keys below fill the stash fields.
		if (paramsDict.ContainsKey("tasksDailyPrize"))
		{
			eParams.allDailyTasksCompleted = Convert.ToInt32(paramsDict["tasksDailyPrize"]);
		}
		if (paramsDict.ContainsKey("tasksWeeklyPrize"))
		{
			eParams.weeklyReward = Convert.ToInt32(paramsDict["tasksWeeklyPrize"]);
		}
		if (paramsDict.ContainsKey("stashGoldPct"))
		{
			eParams.stashCoinsPercentage = Convert.ToInt32(paramsDict["stashGoldPct"]);
		}
		if (paramsDict.ContainsKey("stashEaglePct"))
		{
			eParams.stashEaglesChance = Convert.ToInt32(paramsDict["stashEaglePct"]);
		}
		if (paramsDict.ContainsKey("stashBoostPct"))
		{
			eParams.stashBoostsChance = Convert.ToInt32(paramsDict["stashBoostPct"]);
		}
		if (paramsDict.ContainsKey("stashBoostLimit"))
		{
			eParams.stashBoostsMax = Convert.ToInt32(paramsDict["stashBoostLimit"]);
		}
		if (paramsDict.ContainsKey("stashEagleLimit"))
		{
			eParams.stashEaglesMax = Convert.ToInt32(paramsDict["stashEagleLimit"]);
		}
		if (paramsDict.ContainsKey("stashGoldLimit"))
		{
			eParams.stashCoinsMax = Convert.ToInt32(paramsDict["stashGoldLimit"]);
		}
		if (paramsDict.ContainsKey("stashShow"))
		{
			eParams.piggyBankVisible = (bool)paramsDict["stashShow"];
		}
	}

	/// <summary>
	/// Removes the Evt registrations listed here before the singleton's own teardown in
	/// base.OnDestroy.
	/// </summary>
	public override void OnDestroy() {
		Evt<bool, int, int>.Unregister(EVT_ENERGY_BOUGHT, OnEnergyBought);
		Evt<bool, int, int, string>.Unregister(EVT_SHOOTING_RANGE_TRIALS_BOUGHT, OnShootingRangeTrialsBought);
		Evt<GearItem, string>.Unregister("UserBuyItem", OnUserBoughtItem);
		Evt<GearItem, string, GearItemUpgrade, int>.Unregister("UserUpgradeItem", OnUserUpgradedItem);
		Evt<ChallengeMission, string, float, float, float>.Unregister(EVT_MISSION_FAILED, OnMissionFailed);
		Evt<ChallengeMission>.Unregister(EVT_MISSION_STARTED, OnMissionStarted);
		Evt<ChallengeMission, float, float, float, float>.Unregister(EVT_MISSION_COMPLETED, OnMissionCompleted);
		Evt<string, float>.Unregister(EVT_LEVEL_UP, OnLevelUp);
		Evt<ChallengeMission>.Unregister("ExitToMainMenuClicked", OnMissionAbandoned);
		Evt<PMProductInfo, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnProductPurchaseSuccess);
		Evt<string, string, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		Evt<bool, int>.Unregister(EVT_CURRENCY_BONUS, OnCurrencyBonus);
		Evt<string, string>.Unregister(EVT_SETTINGD_CHANGE, OnSettingsChanged);
		Evt<ActionResult>.Unregister(EVT_RATE_RESULT, OnGameRateResult);
		Evt.Unregister(EVT_CURRENCY_PROMO_TERMINATED, OnCurrencyPromoTerminated);
		Evt<ActionResult>.Unregister(EVT_CURRENCY_PROMO_RESULT, OnCurrencyPromoResult);
		Evt<ActionResult>.Unregister(EVT_SPECIAL_PROMO_RESULT, OnSpecialOfferResult);
		Evt<AdjustAttribution>.Unregister(EVT_ADJUST_RESPONSE, OnAdjustResponse);
		Evt<int, bool, string>.Unregister(EVT_NOTIFICATION_OPENED, OnNotificationOpened);
		Evt<string>.Unregister(EVT_GENUINE, OnApplicationGenuine);
		Evt<string>.Unregister(EVT_MISSION_PROGRESS, OnMissionProgress);
		Evt<string, int, int, int, WeaponItem>.Unregister(EVT_CRATE_BOUGHT, OnCrateBought);
		Evt<string, int>.Unregister(EVT_FACEBOOK_SHARE, OnFacebookShare);
		Evt<string>.Unregister(EVT_DAILY_TASK_COMPLETED, OnDailyTaskCompleted);
		Evt<string, int, int>.Unregister(EVT_DAILY_TASK_REWARD_CLAIMED, OnDailyTaskRewardClaimed);
		Evt<string, int, int>.Unregister(EVT_ACHIEVEMENT_REWARD_CLAIMED, OnAchievementClaimed);
		Evt<string, string>.Unregister(EVT_FACEBOOK_CONNECT, OnFacebookConnect);
		Evt.Unregister(EVT_FACEBOOK_LINK_ERROR, OnFacebookLinkError);
		Evt<string>.Unregister(EVT_INVITES_SENT, OnInvitesSent);
		base.OnDestroy();
	}
	
	#endregion
}
