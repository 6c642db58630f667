/*
 * Builds a scrollable NGUI grid of purchase buttons for the current store tab, mixing a piggy-bank
 * product, timed promotions and ordinary in-app products. Enabling the object, or regaining focus
 * when no purchase is running, registers the event handlers once and rebuilds the list.
 * Product-list, purchase, tab and promotion events also trigger rebuilds or single-button
 * removals. Each button gets an integer ID from one running counter, and two dictionaries map that
 * ID back to a product or a promotion for click handling. A click can pass through
 * ValidatePurchase, which may hold the product in productInfoPending until a confirm popup
 * answers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityHelpers;
using Galnovia;

/// <summary>
/// Grid layout below is done through the UIGridVariableSize component fetched from this same
/// object.
/// </summary>
[RequireComponent(typeof(UIGrid))]
public class PMProductsList : MonoBehaviour
{
	private const float AVAILABLE_PRODUCTS_TIMEOUT = 10.0f;
	private const float PURCHASE_TIMEOUT = 10.0f;
	/// <summary>
	/// Seconds to wait before asking for the product list again after a failed request.
	/// </summary>
	private const float GET_AVAILABLE_PRODUCTS_INTERVAL = 2.0f;

	/// <summary>
	/// Prefabs added after all purchase buttons on every rebuild; they get no ID and are destroyed
	/// with the buttons.
	/// </summary>
	public GameObject[] extraItems;
	[SerializeField] private GameObject promoButtonPrefab;
	[SerializeField] private GameObject specialPromoButtonPrefab;
	/// <summary>
	/// Set by tab-change events; when it holds the default tab, the weapon-tier filter in
	/// GetAllGoodsToDisplay also applies.
	/// </summary>
	public PMPurchaseController.TabType currentTabType;
	/// <summary>
	/// Holds at most one scheduled retry; it is aborted before any new request or retry, and when
	/// the view is disabled.
	/// </summary>
	private UnityHelpers.Sequence delayedAvailableProductsRequest;

	/// <summary>
	/// Every child created by CreateButtons, including extraItems, so RemoveButtons can destroy
	/// them all.
	/// </summary>
	private List<GameObject> buttons;
	/// <summary>
	/// Product waiting on the warning popup from ValidatePurchase; the confirm and cancel handlers
	/// both reset it to null.
	/// </summary>
	private PMProductInfo productInfoPending;

	/// <summary>
	/// Guards against double registration, because InitializeView runs both from OnEnable and on
	/// regaining focus.
	/// </summary>
	private bool eventsRegistered = false;
	/// <summary>
	/// Set in PurchaseProduct and cleared by either purchase result; while it is set, regaining
	/// focus does not rebuild the list.
	/// </summary>
	private bool purchaseInProgress = false;

	/// <summary>
	/// IAP promotions whose promoIAP_ID is listed here use specialPromoButtonPrefab instead of
	/// promoButtonPrefab.
	/// </summary>
	private readonly List<string> SPECIAL_PROMO_IDS = new List<string>() { "mobi.galnovia.gunreloaded.goldenakpromo" };

	/// <summary>
	/// Button ID to product. The IDs are unique across this map and _promotionsToDisplay because
	/// both draw on one counter in CreateButtons.
	/// </summary>
	private Dictionary<int, PMProductInfo> _productsToDisplay;
	private Dictionary<int, TimePromotionData> _promotionsToDisplay;

	/// <summary>
	/// Creates the collections before OnEnable first calls InitializeView, which relies on them.
	/// </summary>
	void Awake()
	{
		buttons = new List<GameObject>();
		_productsToDisplay = new Dictionary<int, PMProductInfo>();
		_promotionsToDisplay = new Dictionary<int, TimePromotionData>();
		HideSimpleMonit();
	}

	/// <summary>
	/// Both teardown paths unregister, so the handlers are detached whichever one happens.
	/// </summary>
	void OnDestroy()
	{
		DisableView();
	}

	void OnDisable()
	{
		DisableView();
	}

	void OnApplicationFocus(bool focus)
	{
		if(!purchaseInProgress && focus == true)
		{
			InitializeView();
		}
	}

	void OnEnable()
	{
		InitializeView();
	}


	/// <summary>
	/// The argument is ignored (InitializeView passes null); the rebuild reads product data from
	/// the controller instead.
	/// </summary>
	private void OnAvailableProductsReceived(List<PMProductInfo> availableProducts)
	{
		HideSimpleMonit();
		CreateButtonsOnEvent();
	}

	/// <summary>
	/// The retry is scheduled only while the list is visible; DisableView aborts any retry still
	/// pending.
	/// </summary>
	private void OnAvailableProductsFailed(string message)
	{
		HideSimpleMonit();

		// Try to download available products again after a while.
		if(gameObject.activeInHierarchy)
		{
			DelayedGetAvailableProducts(GET_AVAILABLE_PRODUCTS_INTERVAL);
		}
	}

	/// <summary>
	/// The rebuild re-runs all filters. For example, a non-consumable whose productID flag is set
	/// in PersistentData drops out of the list.
	/// </summary>
	private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		purchaseInProgress = false;
		CreateButtonsOnEvent();
		DisplayProductPurchased(productInfo);
	}

	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
	{
		purchaseInProgress = false;
		DisplayConfirmPanel("Purchase failed", message);
	}

	private void OnTabChange(PMPurchaseController.TabType tabType)
	{
		currentTabType = tabType;
		CreateButtonsOnEvent();
	}

	/// <summary>
	/// Resolves a button ID in one of three ways: a plain product is validated and then bought; an
	/// IAP promo is bought through the product registered under its promoIAP_ID; any other promo is
	/// paid with virtual currency, and the promo is cleared in the success callback.
	/// </summary>
	void OnCurrButtonClick(int buttonID)
	{
		PMProductInfo productInfo;
		if (_productsToDisplay.ContainsKey(buttonID))
		{
			productInfo = _productsToDisplay[buttonID];
			if (ValidatePurchase(productInfo))
				PurchaseProduct(productInfo);
		}
		else if (_promotionsToDisplay.ContainsKey(buttonID))
		{
			if (_promotionsToDisplay[buttonID].IsIAPPromo())
			{
				productInfo = PMPurchaseController.Instance.GetProductInfoForID(_promotionsToDisplay[buttonID].promoIAP_ID);
				if (productInfo == null)
				{
					DDebug.LogError("Cant buy promo IAP goods : " + _promotionsToDisplay[buttonID].promoIAP_ID + " because there is no PMProduct of such id", LogTags.defaultTag);
					return;
				}

				if (ValidatePurchase(productInfo))
					PurchaseProduct(productInfo);
			}
			else
			{
				TradeSupport.BuyGoodsForVirtualCurrencyWithWarnings(_promotionsToDisplay[buttonID].promoTradableGoods, delegate()
				{
					// The lambda captures buttonID and looks up the dictionary only when the
					// callback runs.
					PeriodicalPromotions.ClearPromo(_promotionsToDisplay[buttonID]);
				});

			}
		}
	}

	/// <summary>
	/// Runs the deferred purchase and then detaches both popup handlers, so a later use of the
	/// shared ConfirmRejectMonit does not call back into this list.
	/// </summary>
	void OnPendingPurchaseConfirmed(GameObject go)
	{
		if (productInfoPending != null)
		{
			PurchaseProduct(productInfoPending);
		}
		else
		{
			DisplayConfirmPanel("Purchase failed", "Something went wrong, your purchase has been canceled");
		}

		productInfoPending = null;

		PopupLoader.PopupDelegate<ConfirmRejectMonit> hideConfirmMonit = (confirmRejectMonit) =>
		{
			confirmRejectMonit.onConfirmClick = null;
			confirmRejectMonit.onCancelClick = null;
		};
		PopupLoader.Instance.GetPopup(hideConfirmMonit);
	}

	void OnPendingPurchaseCanceled(GameObject go)
	{
		productInfoPending = null;

		PopupLoader.PopupDelegate<ConfirmRejectMonit> hideConfirmMonit = (confirmRejectMonit) =>
		{
			confirmRejectMonit.onConfirmClick = null;
			confirmRejectMonit.onCancelClick = null;
		};
		PopupLoader.Instance.GetPopup(hideConfirmMonit);
	}

	/// <summary>
	/// The fresh list arrives through AVAILABLE_PRODUCTS_RECEIVED, which triggers the rebuild.
	/// </summary>
	private void OnProductRestored(PMProductInfo product, IAPTransactionData transactionData)
	{
		// Refresh available products after restoring product.
		GetAvailableProducts();
	}

	/// <summary>
	/// Removes only the button whose promo matches. The ID entry stays in _promotionsToDisplay
	/// until the next CreateButtons clears it.
	/// </summary>
	private void OnPromotionCleared(TimePromotionData promo)
	{
		if (!_promotionsToDisplay.ContainsValue(promo)) return;
			
		foreach (var kv in _promotionsToDisplay)
		{
			if (kv.Value == promo)
			{
				RemoveButton(GetButtonWithID(kv.Key));
				break;
			}
		}
	}

	private void OnPromotionAdded(TimePromotionData arg1)
	{
		CreateButtonsOnEvent();
	}

	/// <summary>
	/// IDs that belong to products are ignored; only a timed-out promo is cleared.
	/// </summary>
	private void OnPromotionButtonTimeOut(int buttonID)
	{
		if (_promotionsToDisplay.ContainsKey(buttonID))
		{
			PeriodicalPromotions.ClearPromo(_promotionsToDisplay[buttonID]);
		}
	}

	/// <summary>
	/// If the product list is already known, it rebuilds through the received handler, which also
	/// hides the loading popup. Otherwise it builds from the defined products, skipping the
	/// availability filter because nothing has been received yet, and then requests the list.
	/// </summary>
	private void InitializeView()
	{
		if(!eventsRegistered)
		{
			EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
			EvtBase<EvtDelegate<string>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
			EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
			EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
			EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
			EvtBase<EvtDelegate<PMPurchaseController.TabType>>.Register("OnTabChange", OnTabChange);
			EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromotionCleared);
			EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromotionAdded);

			EvtBase<EvtDelegate<int>>.Register("PurchaseButtonBase.TIME_OUT", OnPromotionButtonTimeOut);
			eventsRegistered = true;
		}

        if (PMPurchaseController.AvailableProductsReceived)
        {
            OnAvailableProductsReceived(null);
        }
        else
        {
            CreateButtons();
            GetAvailableProducts();
        }
	}

	/// <summary>
	/// The object is deactivated before destruction so it leaves the visible layout at once, and
	/// then the grid is laid out again without it.
	/// </summary>
	void RemoveButton(PurchaseButtonBase btn)
	{
		if (btn == null) return;
		
		buttons.Remove(btn.gameObject);
		btn.gameObject.SetActive(false);
		NGUITools.Destroy(btn.gameObject);

		var grid = GetComponent<UIGridVariableSize>();
		grid.Reposition(); 
		grid.repositionNow = true;
	}

	void DisableView()
	{
		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		EvtBase<EvtDelegate<string>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
		EvtBase<EvtDelegate<PMPurchaseController.TabType>>.Unregister("OnTabChange", OnTabChange);
		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromotionCleared);
		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromotionAdded);
		EvtBase<EvtDelegate<int>>.Unregister("PurchaseButtonBase.TIME_OUT", OnPromotionButtonTimeOut);

		eventsRegistered = false;

		KillDelayedGetAvailableProducts();
		HideSimpleMonit();
	}

	/// <summary>
	/// Cancels any pending retry first so that only one request is outstanding.
	/// </summary>
	void GetAvailableProducts()
	{
		DDebug.Log("Get Available Products for the list", LogTags.inAppPurchases);
		KillDelayedGetAvailableProducts();
		PMPurchaseController.Instance.RequestAvailableProducts();
	}

	/// <summary>
	/// Replaces any earlier scheduled retry rather than adding a second one.
	/// </summary>
	void DelayedGetAvailableProducts(float delay)
	{
		KillDelayedGetAvailableProducts();
		delayedAvailableProductsRequest = Delayed.Call(delay, GetAvailableProducts);
	}

	void KillDelayedGetAvailableProducts()
	{
		if(delayedAvailableProductsRequest != null)
		{
			delayedAvailableProductsRequest.Abort();
			delayedAvailableProductsRequest = null;
		}
	}

	/// <summary>
	/// Finds the pack weapon with the highest MaxWeaponPower and checks it against each owned
	/// weapon in turn. The first owned weapon with the same itemKey, or with WeaponPower above the
	/// pack weapon's weaponBasePower, stores the product as pending, shows a warning and returns
	/// false. A pack with no weapon always passes.
	/// </summary>
	private bool ValidatePurchase(PMProductInfo productInfo)
	{
		WeaponItem maxInPack = null;
		WeaponItem wItem;
		foreach (var gear in productInfo.TradableGoods.Goods.Gears)
		{
			wItem = (gear as WeaponItem);
			if (wItem != null)
			{
				if (maxInPack == null || maxInPack.MaxWeaponPower < wItem.MaxWeaponPower)
					maxInPack = wItem;
			}
		}

		if (maxInPack != null)
		{
			// check to which gears it will upgrade or downgrade
			var ownedWeapons = EquipmentManager.Instance.GetBoughtWeapons();
			foreach (WeaponItem weapon in ownedWeapons)
			{
				// are the weapons identical
				if (weapon.itemKey == maxInPack.itemKey)
				{
					productInfoPending = productInfo;
					DisplayConfirmCancelPanel("Warning!", "This pack contains a weapon that you already owe. Are you sure you want to buy this pack?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);
					return false;
				}

				// Example: the pack weapon has base 50 and max 200, and an owned weapon has power
				// 80. With an owned max of 150 the "can be upgraded" warning appears; with an
				// owned max of 250 the "stronger" warning appears instead.
				if (weapon.WeaponPower > maxInPack.weaponBasePower)
				{
					if (weapon.MaxWeaponPower < maxInPack.MaxWeaponPower)
					{
						productInfoPending = productInfo;
						DisplayConfirmCancelPanel("Warning!", "You picked the weapon that is currently weaker than the best weapon you owe. It can be upgraded to aquire more total power, though. Do you want to proceed?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);
						return false;
					}
					else
					{
						productInfoPending = productInfo;
						DisplayConfirmCancelPanel("Warning!", "Your current weapon is stronger than the one included in this pack! Are you sure you want to continue?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);
						return false;
					}
				}
			}
		}

		return true;
	}

	void RemoveButtons()
	{
		if(buttons != null && buttons.Count > 0)
		{
			foreach(GameObject _goButton in buttons)
			{
				_goButton.SetActive(false);
				NGUITools.Destroy(_goButton);
			}

			buttons.Clear();
		}
	}

	/// <summary>
	/// Items without a PurchaseButtonBase, such as some extraItems, are skipped.
	/// </summary>
	void SetButtonsEnabled(bool value)
	{
		if(buttons != null)
		{
			foreach(GameObject _goButton in buttons)
			{
				PurchaseButtonBase _pb = _goButton.GetComponent<PurchaseButtonBase>();
				
				if(_pb != null)
				{
					_pb.Enabled = value;
				}
			}
		}
	}

	/// <summary>
	/// Event-driven rebuilds are skipped while the object is inactive; OnEnable rebuilds it anyway.
	/// </summary>
	void CreateButtonsOnEvent()
	{
		if(gameObject.activeInHierarchy)
		{
			CreateButtons();
		}
	}

	/// <summary>
	///     Returns iaps and timePromotions, that should be displayed for given tab
	/// </summary>
	private void GetAllGoodsToDisplay(PMPurchaseController.TabType forTab, out List<PMProductInfo> pickedProducts, out List<TimePromotionData> pickedPromos)
	{
		var ____potentialPromos = PeriodicalPromotions.GetCurrPromos();

		TimePromotionData promo;


		for (int pIt = ____potentialPromos.Count - 1; pIt > -1; pIt--)
		{
			promo = ____potentialPromos[pIt];

			// Virtual-currency promos are kept only on the default tab; IAP promos stay on every
			// tab.
			if (!promo.IsIAPPromo() && forTab != default(PMPurchaseController.TabType))
			{
				____potentialPromos.Remove(promo);
			}
		}


		PMPurchaseController _pc = PMPurchaseController.Instance;
		// A new list, so removals here do not change the controller's product list.
		var ____potentialItems = new List<PMProductInfo>(_pc.GetAllDefinedProducts());

		PMProductInfo _productInfo;
		for (int pIt = ____potentialItems.Count - 1; pIt > -1; pIt--)
		{
			_productInfo = ____potentialItems[pIt];

			#region Product filtering

			// if product is hidden or not for current tab, and its not the piggy bank iap
			if ((!_productInfo.visibleInStore || _productInfo.tabType != forTab) && _productInfo.tabType != PMPurchaseController.TabType.All)
			{
				____potentialItems.Remove(_productInfo);
			}
            else if (!_productInfo.consumable && PersistentData.GetBool(_productInfo.productID, false, PersistentData.StartTrackMode.notEncrypted))
            {
                ____potentialItems.Remove(_productInfo);
            }
			// remove unavailable products
			else if (PMPurchaseController.AvailableProductsReceived && !_productInfo.available)
			{
			    ____potentialItems.Remove(_productInfo);
			}

			// remove this product if it is represented by a promo -- valid for IAPs only
			for (int it = ____potentialPromos.Count - 1; it > -1; it--)
			{
				promo = ____potentialPromos[it];

				if (promo.promoIAP_ID == _productInfo.productID)
				{
					if (____potentialItems.Contains(_productInfo))
					{
						promo.promoTradableGoods.Price = _productInfo.TradableGoods.Price; // update prices
						____potentialItems.Remove(_productInfo);
					}
					else
					{
						____potentialPromos.Remove(promo);
					}
				}
			}


			// !!! Additional warp to show weapon packs only for particular tiers
			if (currentTabType == default(PMPurchaseController.TabType))
			{
				WeaponItem maxInPack = null;
				WeaponItem wItem;
				foreach (var gear in _productInfo.TradableGoods.Goods.Gears)
				{
					wItem = (gear as WeaponItem);
					if (wItem != null)
					{
						if (maxInPack == null || maxInPack.weaponBasePower < wItem.weaponBasePower)
							maxInPack = wItem;
					}
				}

				if (maxInPack != null)
				{
					List<ChallengeMissionSet> allTiersList = PersistentAssets.instance.allWorldsMissions.missionSets;
					ChallengeMissionSet tierToCompare = allTiersList[0];
					for (int i = 0; i < allTiersList.Count; i++)
					{
						if (!allTiersList[i].Completed)
						{
							tierToCompare = allTiersList[i];
							break;
						}
					}

					// if the iap is not an current level iap
					// let's remove it from visible iaps
					if (maxInPack.tier != allTiersList.IndexOf(tierToCompare) + 1 && ____potentialItems.Contains(_productInfo))
					{
						____potentialItems.Remove(_productInfo);
					}

				}
			}
			#endregion 
		}


		// The first TabType.All product is pulled out so it can be placed first.
		var jokersWalletIAP = ____potentialItems.FirstOrDefault(x => x.tabType == PMPurchaseController.TabType.All);
		if (jokersWalletIAP != null)
		{
			____potentialItems.Remove(jokersWalletIAP);
		}

		pickedProducts = new List<PMProductInfo>();
		// Index 0 is reserved for this product and may hold null; CreateButtons depends on that
		// slot.
		pickedProducts.Add(jokersWalletIAP); // ensure jokers wallet is at the front
		pickedProducts.AddRange(____potentialItems);

		pickedPromos = ____potentialPromos;
	}

	/// <summary>
	/// Detaches all children, destroys the tracked buttons, then numbers the new buttons in order:
	/// piggy bank, promotions, products. Example with a visible piggy bank, two promos and products
	/// A and B: piggy 0, promos 1 and 2, A 3, B 4. With the piggy bank hidden: promos 0 and 1, A 2,
	/// B 3.
	/// </summary>
	void CreateButtons()
	{
		var grid = GetComponent<UIGridVariableSize>();
		grid.sorting = UIGrid.Sorting.None;
		// Unparenting takes the old children out of the grid at once, before the destruction
		// below.
		foreach (Transform childTr in transform)
		{
			childTr.parent = null;
		}

		RemoveButtons();

		List<PMProductInfo> productsToDisplay;
		List<TimePromotionData> promotionsToDisplay;
		GetAllGoodsToDisplay(currentTabType, out productsToDisplay, out promotionsToDisplay);

		_productsToDisplay.Clear();

		PMProductInfo _productInfo;
		PurchaseButtonBase button;

		int __currId = 0;



		/// Piggy bank
		if(productsToDisplay[__currId] != null && UserPreferences.PiggyBankVisible)
		{
			_productInfo = productsToDisplay[__currId];
			_productsToDisplay.Add(__currId, _productInfo);
			CreateButton(__currId, _productInfo.buttonPrefab, _productInfo.TradableGoods);
			__currId++;
		}
		else
		{
			// When no piggy bank is shown, the reserved slot and any All-tab product are removed,
			// so the product loop starting at __currId 0 begins at a real product.
			productsToDisplay.RemoveAll(x => x == null || x.tabType == PMPurchaseController.TabType.All);
		}
		
		/// Timed promos
		int promotionsIndex = __currId;
		int promotionsCount = promotionsToDisplay.Count;
		_promotionsToDisplay.Clear();
		
		for (int i = 0; i < promotionsCount; i++)
		{
			var __promo = promotionsToDisplay[i];
			
			_promotionsToDisplay.Add(promotionsIndex, __promo);

			GameObject __prefab = promoButtonPrefab;
			if (__promo.IsIAPPromo() && SPECIAL_PROMO_IDS.Contains(__promo.promoIAP_ID))
			{
				__prefab = specialPromoButtonPrefab;
			}

			button = CreateButton(promotionsIndex, __prefab, __promo.promoTradableGoods, __promo.baseTradableGoods);
			// Starts the button countdown from the promo's start time and duration; when it
			// expires, the TIME_OUT event leads to OnPromotionButtonTimeOut.
			button.SetTimeout(__promo.startTime, __promo.durationSecs);
			if (currentTabType == PMPurchaseController.TabType.Coins)
			{
				button.SetBackgroundTint(255, 64, 0);
			}
			promotionsIndex++;
		}

		//normal IAPs
		promotionsCount = productsToDisplay.Count;
		// __currId is 1 when the piggy bank took slot 0, which skips it here.
		for (int i = __currId; i < promotionsCount; i++)
		{
			_productInfo = productsToDisplay[i];
			_productsToDisplay.Add(promotionsIndex, _productInfo);
			
			button = CreateButton(promotionsIndex, _productInfo.buttonPrefab, _productInfo.TradableGoods);

			#region Coins button background Handling

			if(currentTabType == PMPurchaseController.TabType.Coins)
			{
				button.SetBackgroundTint(255, 64, 0);
			}

			#endregion

			promotionsIndex++;
		}

		// x-mas tree, etc
		for(int i = 0; i < extraItems.Length; i++)
		{
			// Extras get no ID or click handler, but are tracked so the next rebuild removes them.
			var _go = NGUITools.AddChild(gameObject, extraItems[i]);
			buttons.Add(_go);
		}

		// fix scroll bar sicks
		transform.parent.GetComponent<UIPanel>().SetDirty();
		transform.parent.GetComponent<UIScrollView>().ResetPosition();

		grid.Reposition();
		grid.repositionNow = true;
	}


	/// <summary>
	/// Returns null and logs an error if the prefab cannot be instantiated or has no
	/// PurchaseButtonBase. baseGoods, when given, is passed on for promo buttons; the click handler
	/// receives the button's ID.
	/// </summary>
	PurchaseButtonBase CreateButton(int id, GameObject prefab, TradableGoods promoGoods, TradableGoods baseGoods = null)
	{
		GameObject _goButton = NGUITools.AddChild(gameObject, prefab);
		
		if(_goButton == null)
		{
			DDebug.LogError("Can't instationate products list button.", LogTags.defaultTag);
			return null;
		}

		_goButton.name = "Product";
		
		PurchaseButtonBase _purchaseButton = _goButton.GetComponent<PurchaseButtonBase>();

		if(_purchaseButton == null)
		{
			DDebug.LogError("Invalid products list button prefab - missing PurchaseButton component.", LogTags.defaultTag);
            return null;
		}
		
		if (baseGoods == null)
		{
			_purchaseButton.SetTradableGoods(id, promoGoods);
		}
		else
		{
			_purchaseButton.SetTradableGoods(id, promoGoods, baseGoods);
		}
		
		_purchaseButton.AddClickHandler(OnCurrButtonClick);
		
		buttons.Add(_goButton);

		return _purchaseButton;
	}

	/// <summary>
	/// Shows the in-progress popup, then hands off to the controller; the result comes back through
	/// the PURCHASE_SUCCESS or PURCHASE_FAILED events.
	/// </summary>
	void PurchaseProduct(PMProductInfo productInfo)
	{
		ShowOperationInProgressNotification();
		purchaseInProgress = true;
        PMPurchaseController.Instance.PurchaseProduct(productInfo, AppData.GetGameViewName(), string.Empty);
	}

	/// <summary>
	/// Checks that the loader exists, since this also runs from Awake and during teardown.
	/// </summary>
	void HideSimpleMonit()
	{
		if (PopupLoader.Instance)
			PopupLoader.Instance.HidePopup<SimpleMonit>();
	}
	void ShowLoadingNotification()
	{
		PopupLoader.PopupDelegate<SimpleMonit> showSimpleMonit = (simpleMonit) =>
		{
			simpleMonit.Show(Localization.Get("operationInProgressHeader", true), Localization.Get("PopupLoadingData", true), false);
		};
		PopupLoader.Instance.GetPopup(showSimpleMonit);
	}

	void ShowOperationInProgressNotification()
	{
		PopupLoader.PopupDelegate<SimpleMonit> showSimpleMonit = (simpleMonit) =>
		{
			simpleMonit.Show(Localization.Get("operationInProgressHeader", true), Localization.Get("operationInProgressDescription", true), false);
		};
		PopupLoader.Instance.GetPopup(showSimpleMonit);
	}

	void HideConfirmPanel()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>();
	}

	/// <summary>
	/// The loading popup is hidden only after the confirm popup has been shown.
	/// </summary>
	void DisplayConfirmPanel(string title, string message)
	{
		PopupLoader.PopupDelegate<ConfirmMonit> showConfirmMonit = (confirmMonit) =>
		{
			confirmMonit.Show(title, message, false);
			HideSimpleMonit();
		};
		PopupLoader.Instance.GetPopup(showConfirmMonit);
	}

	void DisplayProductPurchased(PMProductInfo productInfo)
	{
		string headerText = Localization.Get("PopupPurchaseSucceedHeader", true);
		// The product name comes first, followed by the localized success text.
		string desc = productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription", true);
		PopupLoader.PopupDelegate<ConfirmMonit> showConfirmMonit = (confirmMonit) =>
		{
			confirmMonit.Show(headerText, desc, false);
		};
		PopupLoader.Instance.GetPopup(showConfirmMonit);
		HideSimpleMonit();
	}

	/// <summary>
	/// The callbacks are attached before Show; they stay attached until OnPendingPurchaseConfirmed
	/// or OnPendingPurchaseCanceled clears them.
	/// </summary>
	void DisplayConfirmCancelPanel(string title, string message, Action<GameObject> onConfirm = null, Action<GameObject> onCancel = null)
	{
		PopupLoader.PopupDelegate<ConfirmRejectMonit> showConfMonit = (confirmRejectMonit) =>
		{
			confirmRejectMonit.onConfirmClick = onConfirm;
			confirmRejectMonit.onCancelClick = onCancel;
			confirmRejectMonit.Show(title, message, false);
			HideSimpleMonit();
		};
		PopupLoader.Instance.GetPopup(showConfMonit);
	}

	/// <summary>
	/// Linear search over the tracked objects; objects without a PurchaseButtonBase are skipped,
	/// and it returns null when nothing matches.
	/// </summary>
	private PurchaseButtonBase GetButtonWithID(int id)
	{
		if (buttons == null || buttons.Count == 0) return null;

		PurchaseButtonBase _pb;
		foreach (var go in buttons)
		{
			_pb = go.GetComponent<PurchaseButtonBase>();

			if (_pb != null && _pb.ButtonID == id)
			{
				return _pb;
			}
		}
		return null;
	}
}
