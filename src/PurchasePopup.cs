/*
 * Shows the insufficient-balance popup when the player cannot afford something, offers in-app
 * products to cover the shortfall, and reports the result through success and fail callbacks. A
 * Show call works out the missing amount, registers for purchase-controller events, shows an
 * in-progress notice, and races an engagement request against a two-second timer. Whichever
 * finishes first calls DisplayPopup, which picks and builds the product buttons. A button click
 * starts a purchase: the success event runs the success callback and hides the popup, while a
 * failure only shows a message. Hide unregisters events, fades out, runs the fail callback if
 * nothing was bought, and resets request state through Clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class PurchasePopup : AbstractPopup
{
	public GameObject exitButton;
	public GameObject titleNotEnoughCoins;
	public GameObject titleNotEnoughtEagles;
	public GameObject titleNoBoost;
	public GameObject survivalTip;
	public GameObject buttonPrefab;
	public GameObject content;

	/// <summary>
	/// Returns the cached instance, otherwise finds the popup by its scene object name and caches
	/// its component; logs an error and returns null when neither exists.
	/// </summary>
	public static PurchasePopup Instance
	{
		get
		{
			if (instance != null)
			{
				return instance;
			}

			GameObject purchasePopupGameObject = GameObject.Find("Popup - InsufficientBalance");
			if (purchasePopupGameObject != null)
			{
				instance = purchasePopupGameObject.GetComponent<PurchasePopup>();
				return instance;
			}

			DDebug.LogError("No insufficient balance popup on the scene!", LogTags.inAppPurchases);
			return null;
		}
	}

	[SerializeField]
	private UIScrollView scrollView;
	/// <summary>
	/// Set only for boost requests. When it is non-empty the boost title is shown and products are
	/// matched by pack name instead of currency; PickAppropriateProducts clears it after each use.
	/// </summary>
	private string _curInGameItemKey = string.Empty;
	private static PurchasePopup instance;
	private bool _currencyIsSoft = true;
	private const float AVAILABLE_PRODUCTS_TIMEOUT = 10.0f;
	/// <summary>
	/// OnPurchaseSuccess sets this before calling Hide, so Hide skips the fail callback.
	/// </summary>
	private bool _purchaseSucceded;
	private EvtDelegate _onSuccess;
	private EvtDelegate _onFail;
	private UIPanel _panel;
	private int _neededResources;
	/// <summary>
	/// Two-second fallback that shows the popup with default options if the engagement reply is
	/// late; aborted once the popup is shown.
	/// </summary>
	private UnityHelpers.Sequence _displayPopupTimeout;
	private UnityHelpers.Sequence _availableProductsRequestTimeout;
	private string _requestReason = string.Empty;
	/// <summary>
	/// Makes Show ignore new calls between the request and DisplayPopup; cleared by DisplayPopup
	/// and Clean.
	/// </summary>
	private bool _requestInProgress;
	/// <summary>
	/// Makes sure only one of the engagement reply and the timeout builds the popup.
	/// </summary>
	private bool _popupDisplayed;
	private bool _eventsRegistered;
	private bool _specialOfferBtnClicked;
	private PMProductInfo _specialOfferItem;
	/// <summary>
	/// Parallel to _displayedProducts: button i shows product i, and i comes back as the click id.
	/// </summary>
	private List<PurchaseButtonBase> _purchaseButtonComponents;
	private List<PMProductInfo> _displayedProducts;


	public const string REASON_POWERUP_UPGRADE = "POWERUP_UPGRADE";
	public const string REASON_NOT_ENOUGH_ENERGY = "NOT_ENOUGH_ENERGY";
	public const string REASON_BUY_BOOST = "BUY_BOOST";
	public const string REASON_BUY_CRATE = "BUY_CRATE";
	public const string REASON_BUY_GEAR = "BUY_GEAR";
	public const string REASON_GEAR_UPGRADE = "GEAR_UPGRADE";
	public const string REASON_BUY_SKIN = "BUY_SKIN";
	public const string REASON_SKIP_UPGRADE_DELAY = "SKIP_UPGRADE_DELAY";
	public const string REASON_BUY_MORE_SHOOTING_RANGE_TRIES = "BUY_MORE_SHOOTING_RANGE_TRIES";
	public const string REASON_SPECIAL_OFFER = "SPECIAL_OFFER";

	public static string PURCHASE_POPUP_SHOW_EVENT = "purchasePopupShowEvent";
	public static string PURCHASE_POPUP_HIDE_EVENT = "purchasePopupHideEvent";

	/// <summary>
	/// Registers this as the instance and hides the popup, but activates every child except the
	/// three titles and the tip, so DisplayPopup only has to toggle those four.
	/// </summary>
	private void Awake()
	{
		instance = this;
		gameObject.SetActive(false);
		foreach (Transform child in gameObject.transform)
		{
			if (child.gameObject != titleNotEnoughCoins && child.gameObject != titleNotEnoughtEagles && child.gameObject != survivalTip && child.gameObject != titleNoBoost)
			{
				child.gameObject.SetActive(true);
			}
		}
		_panel = GetComponent<UIPanel>();
	}

	public void OnDestroy()
	{
		UnregisterEvents();
	}

	/// <summary>
	/// Resets the product list scroll each time the popup is activated.
	/// </summary>
	protected void OnEnable()
	{
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Events are unregistered first, so purchase events that arrive during the fade no longer
	/// reach this popup. Clean runs last because it clears the callbacks used just before it.
	/// </summary>
	public override void Hide()
	{
		UnregisterEvents();
		DisablePurchaseButtons();
		HideSimplePanel();
		KillDisplayPopupTimeout();
		titleNoBoost.SetActive(false);
		titleNotEnoughCoins.SetActive(false);
		titleNotEnoughtEagles.SetActive(false);
		survivalTip.SetActive(false);

		// Releases the camera lock taken in Show, but only if the camera is currently locked.
		if (MonoSingleton<PlayerManager>.exists && MonoSingleton<PlayerManager>.instance.cameraController.locked != 0)
		{
			MonoSingleton<PlayerManager>.instance.cameraController.UnlockUserControlls();
		}

		// The fade and the hide event need a visible popup; Hide on an inactive popup still runs
		// the fail callback and Clean.
		if (gameObject.activeInHierarchy)
		{
			if (_panel)
			{
				_panel.alpha = 1.0f;
				FadeUIPanelTo alphaOut = new FadeUIPanelTo(0.0f, 0.25f);
				// Deactivation and OnOutroFinish wait for the 0.25 s fade to zero alpha to finish.
				Call onAlphPanelToFinish = new Call(delegate
				{
					gameObject.SetActive(false);
					OnOutroFinish();
				});

				UnityHelpers.Sequence sequence = new UnityHelpers.Sequence(alphaOut, onAlphPanelToFinish);
				sequence.Start(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
				OnOutroFinish();
			}
			Evt.Dispatch(PURCHASE_POPUP_HIDE_EVENT);
		}

		// Runs on any close without a successful purchase, including the exit button.
		if (_onFail != null && !_purchaseSucceded)
		{
			_onFail();
		}

		Clean();
	}

	/// <summary>
	/// Takes price and currency type from the item and passes no fail callback or item key.
	/// </summary>
	public void Show(GearItem item, string requestReason, EvtDelegate onSuccess)
	{
		int price = item.Price;
		bool currencyIsSoft = item.CurrencyTypeIsSoft;
		Show(price, currencyIsSoft, requestReason, onSuccess);
	}

	public void Show(GearItemUpgrade upgrade, string requestReason, EvtDelegate onSuccess)
	{
		int price = upgrade.Price;
		bool currencyIsSoft = upgrade.currencyTypeIsSoft;
		Show(price, currencyIsSoft, requestReason, onSuccess);
	}

	/// <summary>
	/// base.Show receives the same five values that ShowDequeuedPopup unpacks; the item key is not
	/// among them. If base.Show returns false, nothing else happens.
	/// </summary>
	public void Show(int price, bool currencyIsSoft, string requestReason, EvtDelegate onSuccess, EvtDelegate onFail = null, string itemKey = "")
	{
		if (_requestInProgress)
		{
			return;
		}

		if (!base.Show(false, new object[] { price, currencyIsSoft, requestReason, onSuccess, onFail }))
		{
			return;
		}

		// Other reasons leave the key as it was, but PickAppropriateProducts empties it after
		// every display.
		if (requestReason == REASON_BUY_BOOST)
		{
			_curInGameItemKey = itemKey;
		}

		_requestInProgress = true;
		_popupDisplayed = false;
		_purchaseSucceded = false;
		// Shortfall in the chosen currency. For example, a price of 300 with 120 owned gives 180,
		// and an exact match gives 0, which is kept.
		_neededResources = price - (currencyIsSoft ? (int)UserPreferences.SoftCurrency : (int)UserPreferences.HardCurrency);
		if (_neededResources < 0)
		{
			_neededResources = 1; // just to avoid situation when you have say 150 soft currency and item costs 140 soft currency, 10 lacking is displayed - no sense			
		}
		_currencyIsSoft = currencyIsSoft;
		_requestReason = requestReason;
		_onSuccess = onSuccess;
		_onFail = onFail;
		Evt<bool, int, string>.Dispatch("GameAnalytics.ShortOnCurrency", currencyIsSoft, _neededResources, requestReason);
		RegisterEvents();

		ShowOperationInProgressNotification();

		// The in-progress notice stays up only while products are still being fetched; if they are
		// already known it is removed at once.
		if (!PMPurchaseController.AvailableProductsReceived)
		{
			PMPurchaseController.Instance.RequestAvailableProducts();
		}
		else
		{
			HideSimplePanel();
		}

		KillDisplayPopupTimeout();
		// Falls back to the default popup if the engagement request has not answered within 2
		// seconds.
		_displayPopupTimeout = Delayed.Call(2.0f, DisplayPopupTimeout);

		DeltaDNA.Engagement engagement = new DeltaDNA.Engagement("shortOnCurrencyDP")
		.AddParam("currencyRequestReason", _requestReason)
		.AddParam("isSpecialOffer", (_requestReason == REASON_SPECIAL_OFFER))
		.AddParam("virtualCurrencyName", GameAnalytics.instance.GetCurrencyName(_currencyIsSoft))
		.AddParam("virtualCurrencyType", GameAnalytics.instance.GetCurrencyType(_currencyIsSoft))
		.AddParam("virtualCurrencyAmount", _neededResources);

		// Locks camera controls while the popup is up; Hide unlocks them.
		if (MonoSingleton<PlayerManager>.exists && MonoSingleton<PlayerManager>.instance.cameraController.locked == 0)
		{
			MonoSingleton<PlayerManager>.instance.cameraController.LockUserControlls();
		}

		// A reply passes its parameters to DisplayPopup. An error shows the default popup at once
		// through the timeout path, which also dispatches the promo-terminated event.
		GameAnalytics.instance.RequestEngagement(
			engagement,
			(engageParams, engage) => DisplayPopup(engageParams, engage),
			(e) =>
			{
				KillDisplayPopupTimeout();
				DisplayPopupTimeout();
			}
		);
	}

	private void DisplayPopupTimeout()
	{
		Evt.Dispatch("GameAnalytics.CurrencyPromoTerminated");
		DisplayPopup(null, null); // when engagement service doesn't respond on time, we will display popup with default options
	}

	private void KillDisplayPopupTimeout()
	{
		if (_displayPopupTimeout != null)
		{
			_displayPopupTimeout.Abort();
			_displayPopupTimeout = null;
		}
	}

	/// <summary>
	/// Runs at most once per Show. engageParams is null on the timeout path, which leaves the
	/// promotion at 100.
	/// </summary>
	private void DisplayPopup(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement)
	{
		if (_popupDisplayed)
		{
			return;
		}

		_popupDisplayed = true;
		_requestInProgress = false;
		KillDisplayPopupTimeout();
		HideSimplePanel();

		foreach (Transform child in gameObject.transform)
		{
			if (!child.gameObject == titleNotEnoughCoins && !child.gameObject == titleNotEnoughtEagles && !child.gameObject == survivalTip && !child.gameObject == titleNoBoost)
			{
				child.gameObject.SetActive(true);
			}
		}
		gameObject.SetActive(true);
		// Without an item key, both currency titles get the shortfall text, and only the one for
		// the current currency is activated. The tip shows only for soft currency.
		if (String.IsNullOrEmpty(_curInGameItemKey))
		{
			titleNotEnoughCoins.SetActive(_currencyIsSoft);
			titleNotEnoughCoins.GetComponent<UIText>().text =
				Localization.Get("notEnoughResource") + _neededResources + Localization.Get("shortOfCoins");
			if (survivalTip)
			{
				survivalTip.SetActive(_currencyIsSoft);
			}

			titleNotEnoughtEagles.SetActive(!_currencyIsSoft);
			titleNotEnoughtEagles.GetComponent<UIText>().text =
				Localization.Get("notEnoughResource") + _neededResources + Localization.Get("shortOfEagles");
		}
		else
		{
			titleNoBoost.SetActive(true);
			// The key is "lacking" plus the item key with an "s" appended; for example, the key
			// "Nitro" looks up "lackingNitros".
			titleNoBoost.GetComponent<UIText>().text = Localization.Get("lacking"+_curInGameItemKey.Insert(_curInGameItemKey.Length, "s"));
		}

		// Closing goes through Hide, so it counts as a failure unless a purchase succeeded.
		exitButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			Hide();
		};

		// Stays 100 unless an active currency-promo campaign that is not cached gives a
		// non-negative percentage.
		int promotionPct = 100;
		if (engageParams != null && engageParams.IsCampaignActive && engageParams.engageAction == "CURRENCY_PROMO" && !engageParams.areCached &&
			engageParams.promoPercentage >= 0)
		{
			promotionPct = engageParams.promoPercentage;
		}

		List<PMProductInfo> allAvailableProducts = new List<PMProductInfo>(PMPurchaseController.Instance.GetAllDefinedProducts());
		DisplayProducts(PickAppropriateProducts(allAvailableProducts), promotionPct);

		// If the panel is missing, it is fetched again, but this display skips the fade-in.
		if (_panel == null)
		{
			_panel = GetComponent<UIPanel>();
			DDebug.LogWarning("Panel on purchase popup was null, weird", LogTags.inAppPurchases);
		}
		else
		{
			_panel.alpha = 0.0f;
			FadeUIPanelTo alphaIN = new FadeUIPanelTo(1.0f, 0.25f);
			alphaIN.Start(gameObject);
		}
		Evt.Dispatch(PURCHASE_POPUP_SHOW_EVENT);

		OnIntroFinish();
	}

	/// <summary>
	/// Filters products by currency or pack name, falls back to the single largest product when
	/// nothing matches, sorts in ascending order, and puts the piggy-bank product first when it is
	/// visible.
	/// </summary>
	private List<PMProductInfo> PickAppropriateProducts(List<PMProductInfo> allProducts)
	{
		List<PMProductInfo> products = new List<PMProductInfo>();
		foreach (PMProductInfo product in allProducts)
		{
			if (_curInGameItemKey == string.Empty)
			{
				// Only products without gears and outside the All tab are candidates for currency
				// requests.
				if (product.VisibleInPromotionPopup && product.TradableGoods.Goods.Gears.Length == 0 && product.tabType != PMPurchaseController.TabType.All)
				{
					// A soft-currency shortfall accepts only products with no hard currency, and a
					// hard-currency shortfall the reverse.
					if ((product.TradableGoods.Goods.HardCurrency <= 0 && _currencyIsSoft) || (product.TradableGoods.Goods.SoftCurrency <= 0 && !_currencyIsSoft))
					{
						// Until availability arrives, every product that otherwise matches is
						// listed; OnAvailableProductsReceived fills in prices later.
						if (product.available || PMPurchaseController.AvailableProductsReceived == false)
						{
							products.Add(product);
						}
					}
				}
			}
			else
			{
				// Boost requests match pack names that contain the upper-cased item key.
				if (product.VisibleInPromotionPopup && product.TradableGoods.Goods.PackName.Contains(_curInGameItemKey.ToUpper()) && product.tabType != PMPurchaseController.TabType.All)
				{
					if (product.available || PMPurchaseController.AvailableProductsReceived == false)
					{
						products.Add(product);
					}
				}
			}
		}

		// Cleared so the next Show without a key uses the currency titles and filtering.
		_curInGameItemKey = string.Empty;

		bool bestProductPicked = false;
		if (products.Count == 0)
		{
			products.AddRange(allProducts);
			bestProductPicked = true;
		}

		// Soft is checked first, so the gear-count order applies only to boost requests in hard
		// currency.
		if (_currencyIsSoft)
		{
			products.Sort((a, b) => { return a.TradableGoods.Goods.SoftCurrency < b.TradableGoods.Goods.SoftCurrency ? -1 : 1; });
		}
		else if (_requestReason == REASON_BUY_BOOST)
		{
			products.Sort((a, b) => { return a.TradableGoods.Goods.Gears.Length < b.TradableGoods.Goods.Gears.Length ? -1 : 1; });
		}
		else
		{
			products.Sort((a, b) => { return a.TradableGoods.Goods.HardCurrency < b.TradableGoods.Goods.HardCurrency ? -1 : 1; });
		}

		// After the ascending sort, the last element has the most of the sorted amount, so the
		// fallback shows just that product.
		if (bestProductPicked)
		{
			products = new List<PMProductInfo> { products[products.Count - 1] };
		}

		// The piggy-bank product is the one in the All tab and goes at the top of the list.
		if (UserPreferences.PiggyBankVisible)
		{
			List<PMProductInfo> productsWithPigInside = new List<PMProductInfo>();
			productsWithPigInside.Add(allProducts.Find(x => x.tabType == PMPurchaseController.TabType.All));
			productsWithPigInside.AddRange(products);
			return productsWithPigInside;
		}

		return products;
	}

	/// <summary>
	/// Removes the old buttons, then creates one button per product from that product's own prefab.
	/// A failed instantiation or missing component stops the loop early, leaving fewer buttons than
	/// products.
	/// </summary>
	private void DisplayProducts(List<PMProductInfo> products, int promotionPct)
	{
		UIGridVariableSize grid = content.GetComponent<UIGridVariableSize>();
		// With no sorting, buttons keep the order of the list given.
		grid.sorting = UIGrid.Sorting.None;

		foreach (Transform child in content.transform)
		{
			Destroy(child.gameObject);
		}

		_displayedProducts = products;
		_purchaseButtonComponents = new List<PurchaseButtonBase>();
		for (int i = 0; i < products.Count; ++i)
		{
			var product = products[i];
			GameObject productButtonGO = NGUITools.AddChild(content.gameObject, product.buttonPrefab);
			if (productButtonGO == null)
			{
				DDebug.LogError("Can't instationate products list button.", LogTags.inAppPurchases);
				return;
			}

			PurchaseButtonBase purchaseButton = productButtonGO.GetComponent<PurchaseButtonBase>();
			if (purchaseButton == null)
			{
				DDebug.LogError("Invalid products list button prefab - missing PurchaseButton component.", LogTags.inAppPurchases);
				return;
			}
			_purchaseButtonComponents.Add(purchaseButton);

			// Index i becomes the button id that OnCurrButtonClick uses to look the product up
			// again.
			purchaseButton.SetTradableGoods(i, product.TradableGoods);
			purchaseButton.AddClickHandler(OnCurrButtonClick);
			if (product.tabType == PMPurchaseController.TabType.Coins)
			{
				purchaseButton.SetBackgroundTint(255, 64, 0);
			}
		}

		grid.Reposition();
		grid.repositionNow = true;

	}

	/// <summary>
	/// The flag stops repeated Show calls from registering twice. UnregisterEvents runs whether or
	/// not the flag is set.
	/// </summary>
	private void RegisterEvents()
	{
		if (_eventsRegistered)
		{
			return;
		}

		Evt<List<PMProductInfo>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		Evt<string>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		Evt<string, string, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

		_eventsRegistered = true;
	}

	private void UnregisterEvents()
	{
		Evt<List<PMProductInfo>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		Evt<string>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
		Evt<PMProductInfo, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		Evt<string, string, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

		_eventsRegistered = false;
	}

	private void DisablePurchaseButtons()
	{
		if (_purchaseButtonComponents != null)
		{
			foreach (PurchaseButtonBase purchaseButtonComponent in _purchaseButtonComponents)
			{
				purchaseButtonComponent.Enabled = false;
			}
		}
	}

	/// <summary>
	/// Shared by Show and button clicks. Events, DisplayPopup or DisplayConfirmPanel take the
	/// notice down.
	/// </summary>
	private void ShowOperationInProgressNotification()
	{
		PopupLoader.PopupDelegate<SimpleMonit> onMonitorShow = delegate(SimpleMonit simpleMonit)
		{
			simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
		};

		PopupLoader.Instance.GetPopup<SimpleMonit>(onMonitorShow, null);
	}

	private void HideSimplePanel()
	{
		PopupLoader.Instance.HidePopup<SimpleMonit>(null);
	}

	/// <summary>
	/// Once the confirm panel loads, it replaces the in-progress notice.
	/// </summary>
	private void DisplayConfirmPanel(string title, string message)
	{
		PopupLoader.PopupDelegate<ConfirmMonit> onMonitorShow = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(title, message, false);
			HideSimplePanel();
		};

		PopupLoader.Instance.GetPopup<ConfirmMonit>(onMonitorShow, null);
	}

	private void HideConfirmPanel()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>(null);
	}

	/// <summary>
	/// For each displayed product not yet available, copies price data from the received product
	/// with the same ID and marks it available. Every button is then refreshed by index.
	/// </summary>
	private void OnAvailableProductsReceived(List<PMProductInfo> availableProducts)
	{
		if (_purchaseButtonComponents != null)
		{
			for (int i = 0; i < _purchaseButtonComponents.Count; ++i)
			{
				PurchaseButtonBase purchaseButton = _purchaseButtonComponents[i];

				PMProductInfo pmProduct = _displayedProducts[i];
				if (pmProduct.available == false)
				{
					foreach (PMProductInfo correspondingProduct in availableProducts)
					{
						if (pmProduct.productID == correspondingProduct.productID)
						{
							Price price = correspondingProduct.TradableGoods.Price;

							Galnovia.IAPs.StoreItemVO ri = new Galnovia.IAPs.StoreItemVO();
							ri.price = price.StringValue;
							ri.currencySymbol = price.CurrencySymbol;
							ri.formattedPrice = price.FormattedStringValue;
							ri.currencyCode = price.CurrencyCode;

							pmProduct.FillWithProduct(ri);
							pmProduct.available = true;
							break;
						}
					}
				}
				purchaseButton.SetTradableGoods(i, pmProduct.TradableGoods);
			}

		}
	}

	/// <summary>
	/// A failed fetch only removes the notice; the popup keeps its unpriced buttons.
	/// </summary>
	private void OnAvailableProductsFailed(string message)
	{
		HideSimplePanel();
	}

	/// <summary>
	/// id is the list index given to SetTradableGoods. The notice stays up until the success or
	/// fail event arrives.
	/// </summary>
	private void OnCurrButtonClick(int id)
	{
		PMProductInfo productInfo = _displayedProducts[id];

		if (_specialOfferItem != null && productInfo == _specialOfferItem)
		{
			_specialOfferBtnClicked = true;
		}
		ShowOperationInProgressNotification();
		PMPurchaseController.Instance.PurchaseProduct(productInfo, AppData.GetGameViewName(), _requestReason);
	}

	/// <summary>
	/// The success callback runs before _purchaseSucceded is set and Hide is called, so Hide then
	/// skips _onFail.
	/// </summary>
	private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		DDebug.Log("Purchase success: '" + productInfo.productID + "'", LogTags.inAppPurchases);
		if (_specialOfferBtnClicked)
		{
			Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.success);
			_specialOfferBtnClicked = false;
		}
		if (_onSuccess != null)
		{
			_onSuccess();
		}
		_purchaseSucceded = true;
		Hide();
	}

	/// <summary>
	/// The popup stays open after a failure. Only the exact user-cancel message counts as canceled
	/// for the promo result.
	/// </summary>
	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
	{
		DisplayConfirmPanel("Problem occured", message);
		if (_specialOfferBtnClicked)
		{
			if (message == "Purchase has been canceled by the user.")
			{
				Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.canceled);
			}
			else
			{
				Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.failed);
			}
			_specialOfferBtnClicked = false;
		}
	}

	/// <summary>
	/// Accepts only the five-value array built in Show. Since no item key is carried, a dequeued
	/// boost request shows the currency titles.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams != null && showParams.Length == 5)
		{
			Show((int)showParams[0], (bool)showParams[1], (string)showParams[2], (EvtDelegate)showParams[3], (EvtDelegate)showParams[4]);
		}
	}

	/// <summary>
	/// Resets per-request state. Show resets _popupDisplayed and _purchaseSucceded itself, and the
	/// product lists stay until the next DisplayProducts.
	/// </summary>
	private void Clean()
	{
		_onSuccess = null;
		_onFail = null;
		_neededResources = 0;
		_currencyIsSoft = true;
		_requestReason = string.Empty;
		_requestInProgress = false;
		_specialOfferItem = null;
		_specialOfferBtnClicked = false;
	}
}
