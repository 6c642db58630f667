/*
 * Shows a limited-time offer popup in one of three modes: a single gear item sold for in-game
 * currency at a percentage of its price, an in-app product shown against a base product it is
 * compared with, or a lone in-app product pack. Each Show overload rejects offers whose gears are
 * all owned and non-consumable, passes its arguments to the base popup, plays the intro through
 * DisplayPopup, stores mode and products in fields, may register a timed promotion whose countdown
 * hides the popup on expiry, and wires the confirm button. When store data for an in-app product
 * is not yet available, prices are filled in later by OnAvailableProductsReceived. In-app purchase
 * results arrive through PMPurchaseController events, which are unregistered on Hide, on either
 * result and on destroy. The single-gear path writes the promo price onto the gear's Price while
 * buying and restores the original price on each exit path.
 */
using System.Collections;
using System.Collections.Generic;
using Galnovia.AnimEngine;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Singleton popup; the confirm button's handler is replaced on every successful Show because each
/// mode buys differently, while the reject button is wired once in Init.
/// </summary>
public class SpecialOfferPopup : AbstractSingletonPopup<SpecialOfferPopup>
{
	public GameObject confirmButtonGO;
	public GameObject rejectButtonGO;
	public GameObject softCurrencyIcon;
	public GameObject hardCurrencyIcon;
	public UIText weaponLabel1;
	public UIText weaponLabel2;
	public UIText weaponLabel3;
	public UIText headerText;
	public UIText headerTextLittle;
	public UISprite itemImage;
	public UIText previousPriceText;
	public UIText currentPriceText;
	public UIText currentPriceTextBig;
	public UIText currentPriceTextCenter;
	public GameObject currenciesGO;
	public UIText goldLabel;
	public UIText eaglesLabel;
	public AnimationClip animationClip;

	/// <summary>
	/// Kept apart from the gear because the gear's own Price is overwritten with
	/// _singleGearPromoPrice during a purchase and must be put back from _singleGearOriginalPrice.
	/// </summary>
	private int _singleGearPromoPrice;
	private int _singleGearOriginalPrice;
	private GearItem _singlePromoGear;
	private WeaponSkin _singlePromoGearSkin;
	/// <summary>
	/// Gears of the pack being shown; the first one drives the image, and DisplayGearData counts
	/// them by localized name when that first gear is not a weapon.
	/// </summary>
	private GearItem[] _promoGears;
	/// <summary>
	/// Product bought by the pack confirm button in packPromo and packOffer modes.
	/// </summary>
	private PMProductInfo _productToBuy;
	/// <summary>
	/// Comparison product used only in packPromo mode; the other modes set it to null, so
	/// OnPurchaseSuccess hides a product from the store only in packPromo.
	/// </summary>
	private PMProductInfo _baseProduct;
	/// <summary>
	/// Kept so OnAvailableProductsReceived can register the timed promotion once store data
	/// arrives.
	/// </summary>
	private int _promoDuration;
    /// <summary>
    /// Promotion record of the in-app modes; cleared from PeriodicalPromotions on purchase success
    /// or when its countdown ends.
    /// </summary>
    private TimePromotionData _iapTimePromotion;
	
	public PromoTimer promoTimer;

	/// <summary>
	/// Chooses which widgets DisplayServerDependentData and OnAvailableProductsReceived fill; Hide
	/// sets it back to none, so a product list arriving after Hide changes nothing on screen.
	/// </summary>
	private Mode _currMode;

	/// <summary>
	/// weaponPromo comes from the gear overload of Show, packPromo from the two-product overload,
	/// packOffer from the single-product overload.
	/// </summary>
	enum Mode
    {
        none,
        weaponPromo,
        packPromo,
        packOffer
    }

	public override void Init()
	{
		base.Init();
		// Cancelling goes through OnSpecialPromoQuit so the gear price is restored and the cancel
		// result reported.
		rejectButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = OnSpecialPromoQuit;
	}

    /// <summary>
    /// Drops the promotion reference and the event registrations so the event system stops calling
    /// into a destroyed popup.
    /// </summary>
    public void OnDestroy()
    {
        _iapTimePromotion = null;
		UnregisterEvents();
    }

    /// <summary>
    /// Restores the original price on any gear left from the single-gear path, in case its confirm
    /// flow left the promo price written on it, then reports a canceled result to analytics.
    /// </summary>
    private void OnSpecialPromoQuit()
	{
		Hide();
		if(_singlePromoGear != null)
		{
			_singlePromoGear.Price = _singleGearOriginalPrice;
		}
		
		Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.canceled);		
	}

	/// <summary>
	/// Called only after BuyItem succeeds in the single-gear path: equips the shown skin, adds one
	/// free copy of the gear, puts a weapon into the "weapon" slot and reports success.
	/// </summary>
	private void OnPromoItemBought()
	{
		if(_singlePromoGear != null)
		{
			if(_singlePromoGearSkin != null)
			{
				PersistentDataAccessors.SetEquippedSkin(_singlePromoGear.itemKey, _singlePromoGearSkin.uniqueKey);
			}
            PersistentDataAccessors.AddItemFree(_singlePromoGear, 1);
			if(_singlePromoGear is WeaponItem)
			{
				PersistentDataAccessors.EquipItemToSlot("weapon", _singlePromoGear.itemKey);
			}
		}
		Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.success);		
	}

	/// <summary>
	/// Packs a promo product against its base product; without a promo product it falls back to the
	/// single-product overload, and without a base product it shows nothing.
	/// </summary>
	public virtual bool Show(PMProductInfo baseProduct, PMProductInfo promoProduct, string header, int promoDuration = 0)
    {
        if (baseProduct == null && promoProduct == null)
            return false;

        if (baseProduct == null)
            return false;

		if(promoProduct == null)
		{
			return Show(baseProduct, header, 0);
		}

		GearItem[] gears = promoProduct.TradableGoods.Goods.Gears;
		if (gears.Length < 1 || gears.Length < 1)
			return false;

		// The promo must contain the same goods as the base product, since the header later
		// compares their two prices.
		if(!promoProduct.TradableGoods.Goods.AreGoodsTheSame(baseProduct.TradableGoods.Goods)) return false;

        // allBought stays true only when every gear is owned and not consumable; a pack with two
        // owned weapons plus one consumable, or with any unowned gear, is still offered.
        bool allBought = true;
        for (int i = 0; i < gears.Length; i++)
        {
            if (!PersistentDataAccessors.ItemIsBought(gears[i]) || gears[i].consumable)
            {
                allBought = false;
            }
        }

        if (allBought)
            return false;

        // A false result from the base class stops here; the arguments after true follow the same
        // shape ShowDequeuedPopup later replays, so the two must stay in step.
        if (!base.Show(true, baseProduct, promoProduct, header, promoDuration))
            return false;

        // DisplayPopup fails only when this object has been destroyed; the base state is then
        // closed through OnOutroFinish.
        if (!DisplayPopup())
        {
            OnOutroFinish();
            return false;
        }

		// Fields are written only after the popup is actually displayed, so rejected calls leave
		// the previous offer's state untouched.
		_currMode = Mode.packPromo;
		_baseProduct = baseProduct;
		_productToBuy = promoProduct;
		_promoDuration = promoDuration;
		_promoGears = gears;

		GearItem gear = _promoGears[0];

		if(string.IsNullOrEmpty(header))
		{
			header = Localization.Get("promoSpecialActionPack");
		}
		
		// Turned on unconditionally in this mode; it shows either the countdown text or the
		// header.
		headerTextLittle.gameObject.SetActive(true);

        _iapTimePromotion = null;
        // The timed promotion is registered now only if both products already have store data;
        // otherwise OnAvailableProductsReceived registers it using _promoDuration.
        if (promoDuration > 0 && promoProduct.available && baseProduct.available)
        {
            _iapTimePromotion = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            if (_iapTimePromotion != null)
            {
                // The countdown writes into headerTextLittle's label; on expiry it removes the
                // promotion and hides the popup.
                if (promoTimer != null) promoTimer.SetTimer(_iapTimePromotion.startTime, _iapTimePromotion.durationSecs, headerTextLittle.mainLabel as UILabel, PromoTimer.DisplayMode.labeled, delegate
                {
                    PeriodicalPromotions.ClearPromo(_iapTimePromotion);
                    Hide();
                }, Localization.Get("timeLeft") + ": ");
            }
        }
        else
        {			
			headerTextLittle.text = header;
        }

		// The currency row appears only when the pack grants soft or hard currency, and then shows
		// both amounts, zero included.
		if(_productToBuy.TradableGoods.Goods.SoftCurrency > 0f ||  _productToBuy.TradableGoods.Goods.HardCurrency > 0f)
		{
			currenciesGO.SetActive(true);
			goldLabel.text = _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
			eaglesLabel.text = _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
		}
		
		// With store data, prices are shown at once; otherwise placeholders and a "buy" label are
		// shown, the product list is requested, and OnAvailableProductsReceived fills in prices
		// when it arrives.
		if (_productToBuy.available && _baseProduct.available)
        {
            DisplayServerDependentData();
        }
        else
        {
			headerText.text = Localization.Get("promoSpecialActionPack");
			previousPriceText.text = string.Empty;
			currentPriceTextCenter.text = string.Empty;
            currentPriceTextBig.gameObject.SetActive(true);
            currentPriceTextBig.text = Localization.Get("buy");
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.RequestAvailableProducts();
        }

		Debug.Log("GEAR 222: "+gear.gearName);

        // A registered promotion supplies its own icon path; otherwise PeriodicalPromotions gives
        // one for the product.
        if (_iapTimePromotion != null)
            DisplayGear(_iapTimePromotion.promoTradableGoods.Goods.CustomIconPath, gear);
        else
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(promoProduct), gear);

		SetPackConfirmButtonActions();
		if (_iapTimePromotion != null)
			DisplayGearData(gear, PeriodicalPromotions.GetSkinForPromotion(_iapTimePromotion.promoTradableGoods.Goods));
		else
			DisplayGearData(gear, PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods));
		return true;
	}

	/// <summary>
	/// Shows a single in-app pack without a comparison product; returns false on a null product, a
	/// pack with no gears, or a pack whose gears are all owned and non-consumable.
	/// </summary>
	public virtual bool Show(PMProductInfo product, string header, int promoDuration = 0)
	{
		GearItem[] gears = product != null ? product.TradableGoods.Goods.Gears : null;
		if (product == null || gears.Length < 1)
			return false;

        bool allBought = true;
        for (int i = 0 ; i < gears.Length; i++)
        {
            if (!PersistentDataAccessors.ItemIsBought(gears[i]) || gears[i].consumable) 
			{
				allBought = false;
			}
        }

        if (allBought)
            return false;

        if (!base.Show(true, product, header, promoDuration))
            return false;

		if (!DisplayPopup())
        {
            OnOutroFinish();
            return false;
        }

		// Null base product keeps packPromo-only logic, such as hiding the base product after
		// purchase, out of this mode.
		_baseProduct = null;
		_currMode = Mode.packOffer;
		_promoGears = gears;
		_productToBuy = product;
		_promoDuration = promoDuration;
		GearItem gear = _promoGears[0];

		if(string.IsNullOrEmpty(header))
		{
			header = Localization.Get("promoSpecialActionPack");
		}
		
        _iapTimePromotion = null;
        // Unlike packPromo, the promotion is registered even when store data is missing;
        // OnAvailableProductsReceived registers it again once the list arrives.
        if (promoDuration > 0)
        {
            _iapTimePromotion = PeriodicalPromotions.SetPromotion(product, promoDuration, true);
            if (_iapTimePromotion != null)
            {
                headerTextLittle.gameObject.SetActive(true);
                if (promoTimer != null) promoTimer.SetTimer(_iapTimePromotion.startTime, _iapTimePromotion.durationSecs, headerTextLittle.mainLabel as UILabel, PromoTimer.DisplayMode.labeled, delegate
                {
                    PeriodicalPromotions.ClearPromo(_iapTimePromotion);
                    Hide();
                }, Localization.Get("timeLeft") + ": ");
            }
        }

		if(string.IsNullOrEmpty(header))
		{
			header = Localization.Get("promoSpecialActionPack");
		}
		headerText.text = header;

		if(_productToBuy.TradableGoods.Goods.SoftCurrency > 0f ||  _productToBuy.TradableGoods.Goods.HardCurrency > 0f)
		{
			currenciesGO.SetActive(true);
			goldLabel.text = _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
			eaglesLabel.text = _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
		}

		// The big price label is always used in this mode, holding "buy" until
		// DisplayServerDependentData writes the store price.
		currentPriceTextBig.gameObject.SetActive(true);

		if (_productToBuy.available)
        {
            DisplayServerDependentData();
        }
        else
        {
			currentPriceTextBig.text = Localization.Get("buy");
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.RequestAvailableProducts();
        }

		Debug.Log("GEAR: "+gear.gearName);

        if (_iapTimePromotion != null)
            DisplayGear(_iapTimePromotion.promoTradableGoods.Goods.CustomIconPath, gear);
        else
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(product), gear);
		SetPackConfirmButtonActions();
		if (_iapTimePromotion != null)
			DisplayGearData(gear, PeriodicalPromotions.GetSkinForPromotion(_iapTimePromotion.promoTradableGoods.Goods));
		else
			DisplayGearData(gear, PeriodicalPromotions.GetSkinForPromotion(product.TradableGoods.Goods));
		return true;
	}
	
	/// <summary>
	/// Sells one gear for in-game currency; promoPercent is the share of the original price the
	/// player pays, with 100 meaning full price.
	/// </summary>
	public virtual bool Show(GearItem gear, int promoPercent, string header, int promoDuration = 0, WeaponSkin skin = null)
	{
		if(PersistentDataAccessors.ItemIsBought(gear) && !gear.consumable)
		{
			return false;
		}

		if (!base.Show(true, gear, promoPercent, header, promoDuration))
			return false;

		if (gear == null)
		{
			return false;
		}

		if (!DisplayPopup())
		{
			return false;
		}

		_baseProduct = null;
		_currMode = Mode.weaponPromo;

		if(string.IsNullOrEmpty(header))
		{
			header = Localization.Get("promotionOneTimeOffer");
		}
		
		_singleGearOriginalPrice = gear.Price;
		// Truncated toward zero: price 999 with promoPercent 70 gives 699.3, stored as 699, and
		// the header reads "30% OFF".
		_singleGearPromoPrice = (int)(gear.Price * (promoPercent / 100.0f));

		_singlePromoGear = gear;

		// A passed skin wins; otherwise DrawSkin picks one at random, or none for non-weapons.
		if(skin == null)
			_singlePromoGearSkin = DrawSkin(_singlePromoGear);
		else
			_singlePromoGearSkin = skin;

		// At full price only the header is shown, with no struck-out previous price.
		if(promoPercent != 100)
		{
			headerText.text = (100 - promoPercent) + "% OFF";
			headerTextLittle.gameObject.SetActive(true);
			headerTextLittle.text = header;
			previousPriceText.gameObject.SetActive(true);
			// gear.Price still holds the original here, since the promo price is written onto the
			// gear only inside the confirm handler.
			previousPriceText.text = _singlePromoGear.Price.ToString();
		}
		else
		{
			headerText.text = header;
		}

		// Icon preference: skin icon texture, then gear icon path; an empty name makes DisplayGear
		// hide the image.
		string iconName = string.Empty;
		if(_singlePromoGearSkin != null)
			iconName = _singlePromoGearSkin.iconTextureName;
		else
		{
			if(!string.IsNullOrEmpty(_singlePromoGear.iconPath))
				iconName = _singlePromoGear.iconPath;
		}

        TimePromotionData promoData = null;
        // A timed offer is stored as a one-gear pack at the promo price in the gear's currency;
        // with a discount, a copy at the original price goes in as the old item so the promotion
        // holds both prices.
        if (promoDuration > 0)
        {
            VirtualGoodsPack vgp = new VirtualGoodsPack
            {
                Gears = new GearItem[1] { gear },
                Skins = new WeaponSkin[1] { _singlePromoGearSkin },
                CustomIconPath = iconName
            };
            Price pr = new Price { Value = _singleGearPromoPrice, CurrencyType = gear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard };
            TradableGoods itemToBuy = new TradableGoods(vgp, pr);
            if (promoPercent != 100)
            {
                vgp = vgp.Clone();
                pr = pr.Clone();
                pr.Value = gear.Price;
                TradableGoods oldItem = new TradableGoods(vgp, pr);
                promoData = PeriodicalPromotions.SetPromotion(itemToBuy, oldItem, promoDuration, true);
            }
            else
            {
                promoData = PeriodicalPromotions.SetPromotion(itemToBuy, promoDuration, true);
            }

            if (promoData != null)
            {
                headerTextLittle.gameObject.SetActive(true);
                if (promoTimer != null)
                {
                    promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, headerTextLittle.mainLabel as UILabel, PromoTimer.DisplayMode.labeled, delegate
                    {
                        PeriodicalPromotions.ClearPromo(promoData);
                        Hide();
                    }, Localization.Get("timeLeft") + ": ");
                }
            }
        }

		// Promo price is shown at every percentage, including 100 where it equals the original.
		currentPriceText.gameObject.SetActive(true);
		currentPriceText.text = _singleGearPromoPrice.ToString();

		// Weapons get name with tier, max power in yellow and skin edition; other gears get empty
		// labels.
		SetLabel(weaponLabel1, _singlePromoGear is WeaponItem ? _singlePromoGear.LocalizedName + " " + Localization.Get("arsenalTier") + " " + (_singlePromoGear as WeaponItem).tier : string.Empty);
		SetLabel(weaponLabel2, _singlePromoGear is WeaponItem ? Localization.Get("promomaxpower") +  " " + (_singlePromoGear as WeaponItem).MaxWeaponPower : string.Empty, PredefinedColor.GetColor(PredefinedColor.COLOR.SPECIAL_YELLOW));
		SetLabel(weaponLabel3, _singlePromoGearSkin != null ? _singlePromoGearSkin.displayName.ToUpper() + " EDITION" : string.Empty);

		if(_singlePromoGear.CurrencyTypeIsSoft)
		{
			softCurrencyIcon.SetActive(true);
		}
		else
		{
			hardCurrencyIcon.SetActive(true);
		}
		
		DisplayGear(iconName, gear, _singlePromoGearSkin);

		// After the blink finishes, the promo price is written onto the gear so the money check,
		// confirmation popup, purchase popup and BuyItem all see the discounted price; every
		// outcome below writes the original price back.
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = new UIButtonDelegate.UIDelegate(() => 
        {
			UISpriteBlink uispriteBlink = confirmButtonGO.SafeComponent<UISpriteBlink>();
            uispriteBlink.OnFinished = delegate()
            {
				if(_singlePromoGear != null)
				{
                    _singlePromoGear.Price = _singleGearPromoPrice;
                    
                    // With enough money a confirmation popup buys directly; otherwise a purchase
                    // popup gets currency first and its success opens the same confirmation.
                    if (UserPreferences.HasMoneyForItem(_singlePromoGear))
                    {
                        PopupLoader.PopupDelegate<ConfirmationPopup> goBack = delegate(ConfirmationPopup popup)
                        {
                            popup.Show(_singlePromoGear,
                                delegate
                                {
                                    // promoData is null for untimed offers; ClearPromo receives it
                                    // either way.
                                    if (PersistentDataAccessors.BuyItem(_singlePromoGear))
                                    {
                                        _singlePromoGear.Price = _singleGearOriginalPrice;
                                        PeriodicalPromotions.ClearPromo(promoData);
                                        OnPromoItemBought();
                                        Hide();
                                    }
                                    else
                                        _singlePromoGear.Price = _singleGearOriginalPrice;
                                },
                                delegate
                                {
                                    _singlePromoGear.Price = _singleGearOriginalPrice;
                                });
                        };
                        PopupLoader.Instance.GetPopup<ConfirmationPopup>(goBack);
                    }
                    else
                    {
                        PopupLoader.PopupDelegate<PurchasePopup> goBack = delegate (PurchasePopup purchasePopup)
                        {
                            EvtDelegate onReject = new EvtDelegate(() =>
                            {
                                _singlePromoGear.Price = _singleGearOriginalPrice;
                            });

                            EvtDelegate onSuccessPurchase = new EvtDelegate(() =>
                            {
                                EvtDelegate onReject2 = new EvtDelegate(() =>
                                {
                                    _singlePromoGear.Price = _singleGearOriginalPrice;
                                });

                                EvtDelegate onSuccess2 = new EvtDelegate(() =>
                                {
                                    if (PersistentDataAccessors.BuyItem(_singlePromoGear))
                                    {
                                        _singlePromoGear.Price = _singleGearOriginalPrice;
                                        PeriodicalPromotions.ClearPromo(promoData);
                                        OnPromoItemBought();
                                        Hide();
                                    }
                                    else
                                        _singlePromoGear.Price = _singleGearOriginalPrice;
                                });

                                PopupLoader.PopupDelegate<ConfirmationPopup> goBack2 = delegate (ConfirmationPopup popup)
                                {
                                    popup.Show(_singlePromoGear, onSuccess2, onReject2);
                                };
                                PopupLoader.Instance.GetPopup<ConfirmationPopup>(goBack2);
                            });

                            // Price here is already the promo price, so the purchase popup asks
                            // for the discounted amount.
                            purchasePopup.Show(_singlePromoGear.Price, _singlePromoGear.CurrencyTypeIsSoft, "SPECIAL_OFFER", onSuccessPurchase, onReject, string.Empty);
                        };
                        PopupLoader.Instance.GetPopup<PurchasePopup>(goBack);
                    }
				}
            };
			uispriteBlink.SetAnimationParams(confirmButtonGO, 0.0f, 0, false);
			uispriteBlink.Play();
        });

		return true;
	}

	/// <summary>
	/// Fills price widgets that need store data; called only once the relevant products report
	/// available.
	/// </summary>
	private void DisplayServerDependentData()
    {
        if(_currMode == Mode.packPromo)
		{
			// Truncated ratio of base to promo price: a base of 10 and a promo of 5 give "200% "
			// plus the localized text.
			headerText.text = ((int)(_baseProduct.TradableGoods.Price.Value / _productToBuy.TradableGoods.Price.Value * 100f)) + "% " + Localization.Get("promoMoreValue");
			currentPriceTextBig.gameObject.SetActive(false);
			previousPriceText.gameObject.SetActive(true);
			previousPriceText.text = _baseProduct.TradableGoods.Price.FormattedStringValue;
			currentPriceTextCenter.gameObject.SetActive(true);
			currentPriceTextCenter.text = _productToBuy.TradableGoods.Price.FormattedStringValue;
		}
		else if(_currMode == Mode.packOffer)
		{
			currentPriceTextBig.text = _productToBuy.TradableGoods.Price.FormattedStringValue;
		}
    }

	/// <summary>
	/// Each confirm click shows an in-progress notice and registers for both purchase results
	/// before calling PurchaseProduct, so the result events are caught; the handlers unregister
	/// again.
	/// </summary>
	private void SetPackConfirmButtonActions()
	{
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = new UIButtonDelegate.UIDelegate(() =>
        { 
        	UISpriteBlink uispriteBlink = confirmButtonGO.SafeComponent<UISpriteBlink>();
            uispriteBlink.OnFinished = delegate()
            {
			    if (_productToBuy != null)
			    {
			        PopupLoader.PopupDelegate<SimpleMonit> goBack = delegate(SimpleMonit simpleMonit)
			        {
			            simpleMonit.Show(Localization.Get("operationInProgressHeader"),
			                Localization.Get("operationInProgressDescription"), false);
			        };

			        PopupLoader.Instance.GetPopup<SimpleMonit>(goBack);

			        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
			        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

			        PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName());
			    }
			};
			uispriteBlink.SetAnimationParams(confirmButtonGO, 0.0f, 0, false);
			uispriteBlink.Play();
		});
	}

	/// <summary>
	/// Used on destroy; also drops the product-list handler, which nothing else in this class
	/// unregisters.
	/// </summary>
	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		UnregisterPurchaseEvents();
	}

	/// <summary>
	/// Called by both result handlers and by Hide, so a result arriving after Hide is no longer
	/// handled here.
	/// </summary>
	private void UnregisterPurchaseEvents()
	{
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
	}
	
	/// <summary>
	/// The received list itself is not read; availability is re-checked on the stored products, and
	/// the timed promotion is registered now that store data exists.
	/// </summary>
	private void OnAvailableProductsReceived(List<PMProductInfo> products)
    {
        TimePromotionData promoData = null;
		if(_currMode == Mode.packPromo)
		{
            promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            // Only packPromo keeps the record in _iapTimePromotion, which OnPurchaseSuccess
            // clears.
            _iapTimePromotion = promoData;
			if(_baseProduct.available && _productToBuy.available)
	        {
				DisplayServerDependentData();
			}
	        else
	        {
                DDebug.LogError("Some IAPs requested for promotion are not available in the store: " + _baseProduct.productID + " " + _productToBuy.productID, LogTags.defaultTag);
			}
		}
		else if(_currMode == Mode.packOffer)
		{
            promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _promoDuration, true);
			if(_productToBuy.available)
	        {
				DisplayServerDependentData();
			}
	        else
	        {
	        	DDebug.LogError("IAP requested for promotion is not available in the store: " + _productToBuy.productID, LogTags.defaultTag);
			}
		}

        // Mode none leaves promoData null, so nothing starts after the popup was hidden.
        if (promoData != null)
        {
            if (promoTimer != null)
            {
                headerTextLittle.gameObject.SetActive(true);
                promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, headerTextLittle.mainLabel as UILabel, PromoTimer.DisplayMode.labeled, delegate
                {
                    PeriodicalPromotions.ClearPromo(promoData);
                    Hide();
                }, Localization.Get("timeLeft") + ": ");
            }
        }
    }

    /// <summary>
    /// Work waits until the ConfirmMonit popup is loaded; a non-consumable base product is then
    /// hidden from the store before the success message and Hide.
    /// </summary>
    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> goBack = delegate(ConfirmMonit confirmMonit)
        {
            UnregisterPurchaseEvents();
            PeriodicalPromotions.ClearPromo(_iapTimePromotion);
            PopupLoader.Instance.HidePopup<SimpleMonit>();
            if(_baseProduct != null && !_baseProduct.consumable)
            {
            	_baseProduct.visibleInStore = false;
            }
            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader"), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"),
                false);
            Hide();
        };

        PopupLoader.Instance.GetPopup<ConfirmMonit>(goBack);
    }

    /// <summary>
    /// The popup stays open after a failure, so the player can press confirm again, which registers
    /// the handlers anew.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> goBack = delegate(ConfirmMonit confirmMonit)
        {
            UnregisterPurchaseEvents();
            PopupLoader.Instance.HidePopup<SimpleMonit>();
            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message, false);
        };

        PopupLoader.Instance.GetPopup<ConfirmMonit>(goBack);
    }
    
    /// <summary>
    /// Only weapons have skins; country-based skins are excluded. With three or more candidates
    /// Random.Range(1, count) picks an index from 1 to count-1, with two it takes index 1, and
    /// index 0 is used only when it is the only candidate.
    /// </summary>
    private WeaponSkin DrawSkin(GearItem gearItem)
	{
		WeaponSkin skin = null;
		List<WeaponSkin> random = new List<WeaponSkin>();
		if(!(gearItem is WeaponItem))
		{
			return null;
		}
			
		WeaponItem weapon = gearItem as WeaponItem;
		
		foreach (WeaponSkin woodlandSkin in weapon.availableSkins)
		{
			if(!woodlandSkin.countryBased)
				random.Add(woodlandSkin);
		}

		if (random.Count > 2)
		{
			int toDraw = Random.Range(1, random.Count);
			skin = random[toDraw];
		}
		else if (random.Count > 1)
			skin = random[1];
		else if (random.Count > 0)
			skin = random[0];

		return skin;
	}

	/// <summary>
	/// Resets shared widgets, plays the intro clip when set with OnIntroFinish at its end, shows
	/// the children and plays any attached sound.
	/// </summary>
	private bool DisplayPopup()
	{
		// Unity's overloaded equality makes a destroyed object compare equal to null.
		if(this == null)
		{
			return false;
		}
		HideCommonAssets();
		if (animationClip)
		{
			UIClipAnimation clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.SetAnimationParams(animationClip, null, 0.0f, 1.1f, true);
			clipAnimation.OnFinished = delegate()
            {
				OnIntroFinish();
			};
			clipAnimation.Play();
		}
		SetThisVisible(true);
		AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
		{
			audioSource.Play();
		}
		return true;
	}

	/// <summary>
	/// For a non-weapon first gear, the pack's gears are grouped by localized name: Medkit, Medkit,
	/// Grenade give "Medkit x 2" and "Grenade x 1", at most three entries filling the three labels.
	/// </summary>
	private void DisplayGearData(GearItem gearToDisplay, WeaponSkin skin)
	{
		if(gearToDisplay is WeaponItem)
		{
			SetLabel(weaponLabel1, gearToDisplay.LocalizedName + " " + Localization.Get("arsenalTier") + " " + (gearToDisplay as WeaponItem).tier);
			SetLabel(weaponLabel2, Localization.Get("promomaxpower") +  " " + (gearToDisplay as WeaponItem).MaxWeaponPower, PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN_TEXT));
			SetLabel(weaponLabel3, skin != null ? skin.displayName.ToUpper() + " EDITION" : string.Empty);
		}
		else
		{
			Dictionary<string, int> dict = new Dictionary<string, int>();
			string gearName = string.Empty;
			for (int idx = 0; idx < _promoGears.Length; idx++)
			{
				gearName = _promoGears[idx].LocalizedName;
				if (dict.ContainsKey(gearName))
					dict[gearName]++;
				else
					dict[gearName] = 1;
			}

			int j = 0;
			Color gearColor = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);
			foreach (KeyValuePair<string, int> pair in dict)
			{
				j++;

				if (j == 1)
					SetLabel(weaponLabel1, pair.Key + " [" + gearColor.ToHexString() + "]x " + pair.Value);
				else if (j == 2)
					SetLabel(weaponLabel2, pair.Key + " [" + gearColor.ToHexString() + "]x " + pair.Value);
				else if (j == 3)
					SetLabel(weaponLabel3, pair.Key + " [" + gearColor.ToHexString() + "]x " + pair.Value);
				else
					break;
			}
		}
	}

	/// <summary>
	/// Shows a sprite when the atlas can supply gearName, otherwise a 3D weapon preview built
	/// inside itemImage; an empty name hides the image.
	/// </summary>
	private void DisplayGear(string gearName, GearItem gear = null, WeaponSkin skin = null)
	{
		if (!string.IsNullOrEmpty(gearName))
		{
			itemImage.gameObject.SetActive(true);
			itemImage.spriteName = gearName;
			ClearTexture();
			UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
			// Fits the sprite to 70% of the screen in UI units: activeHeight 720 on a 1920x1080
			// screen gives 0.4667, so width 896 and height limit 504.
			float scaleFactor = root != null ? (float)root.activeHeight / (float)Screen.height * 0.7f : 1;
			int width = (int)(Screen.width * scaleFactor);
			int height = (int)(Screen.height * scaleFactor);
			if(itemImage.GetComponent<AutoAtlas>().Refresh())
			{
				itemImage.enabled = true;
				itemImage.keepAspectRatio = UIWidget.AspectRatioSource.Free;
				itemImage.MakePixelPerfect();
				itemImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				itemImage.width = width;
				// The sprite is first sized by width and switched to height when that makes it
				// taller than the limit.
				if(itemImage.height > height)
				{
					itemImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
					itemImage.height = height;
				}
				Debug.Log("SpecjalOfferPopup trolololo");
				UITexture tex = GetComponent<UITexture>();
				if(tex != null)
				{
					tex.enabled = false;
				}
			}
			else
			{
				Debug.Log("SpecjalOfferPopup"+ gear);
				Debug.Log(StackTraceUtility.ExtractStackTrace());

				// The preview model replaces the sprite, which is disabled, and scales in through
				// AnimateGameObject.
				GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(itemImage.gameObject, (WeaponItem) gear, 5f,
					WeaponPreviewType.MenuItemPreview, skin, (int) CharacterLayer.ClickableUIElement);
				StartCoroutine(AnimateGameObject(itemImage.gameObject));
				itemImage.enabled = false;
			}
		}
		else
		{
			itemImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Drops any texture left on the image object before a sprite is shown.
	/// </summary>
	private void ClearTexture()
	{
		UITexture tex = itemImage.gameObject.GetComponent<UITexture>();
		if(tex != null)
		{
			tex.mainTexture = null;
		}
	}

	/// <summary>
	/// Replays a queued Show by argument count and first argument type; a queued single-gear offer
	/// carries no skin, so DrawSkin picks one again.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null)
        {
			if(showParams.Length == 4 && showParams[0] is GearItem)
			{
				Show(showParams[0] as GearItem, (int)showParams[1], (string)showParams[2], (int)showParams[3]);
			}
			else if(showParams.Length == 4)
			{
				Show(showParams[0] as PMProductInfo, showParams[1] as PMProductInfo, (string)showParams[2], (int)showParams[3]);
			}
			else if(showParams.Length == 3)
			{
				Show(showParams[0] as PMProductInfo, (string)showParams[1], (int)showParams[2]);
			}
        }
    }

	private void SetLabel(UIText label, string text)
	{
		SetLabel(label, text, Color.white);
	}

	/// <summary>
	/// Prefixes the text with an NGUI colour tag built from the hex colour and fades the label in.
	/// </summary>
	private void SetLabel(UIText label, string text, Color color)
	{
		label.text = "[" + color.ToHexString() + "]" + text;
		StartCoroutine(AnimateAlpha(label.GetComponent<UIWidget>()));
	}

    /// <summary>
    /// Starts at a quarter of the original scale and grows 4% per fixed update; 1.04^36 first
    /// exceeds 4, so about 36 steps, then snaps to the exact start scale.
    /// </summary>
    private IEnumerator AnimateGameObject(GameObject obj)
    {
        Vector3 starScale = obj.transform.localScale;
        obj.transform.localScale = obj.transform.localScale / 4;
        while (obj.transform.localScale.magnitude < starScale.magnitude)
        {
            obj.transform.localScale *= 1.04f;
            yield return new WaitForFixedUpdate();
        }
        obj.transform.localScale = starScale;
    }

	/// <summary>
	/// Fades from 0 to 1 in 101 fixed-update steps.
	/// </summary>
	IEnumerator AnimateAlpha(UIWidget label = null)
	{
		label.alpha = 0;
		for(int i = 0 ;i <= 100 ;i++)
		{
			label.alpha = i/100f;
            yield return new WaitForFixedUpdate();
		}
		label.alpha = 1f;
	}

    /// <summary>
    /// Toggles only direct children; the root object stays active, so coroutines and the clip
    /// animation keep running.
    /// </summary>
    public virtual void SetThisVisible(bool value)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
			transform.GetChild(i).gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Turns off optional widgets so each Show enables only the ones its mode needs.
    /// </summary>
    public void HideCommonAssets()
    {
    	headerTextLittle.gameObject.SetActive(false);
		previousPriceText.gameObject.SetActive(false);
		currentPriceText.gameObject.SetActive(false);
		currentPriceTextBig.gameObject.SetActive(false);
		currentPriceTextCenter.gameObject.SetActive(false);
		currenciesGO.gameObject.SetActive(false);
		hardCurrencyIcon.SetActive(false);
		softCurrencyIcon.SetActive(false);
    }

    /// <summary>
    /// Always returns true; the callbacks are attached before the popup is shown.
    /// </summary>
    private bool DisplayConfirmationPopup(string title, string message, System.Action<GameObject> onConfirm = null, System.Action<GameObject> onCancel = null)
    {
        PopupLoader.PopupDelegate<ConfirmRejectMonit> goBack = delegate(ConfirmRejectMonit confirmRejectMonit)
        {
            confirmRejectMonit.onConfirmClick = onConfirm;
            confirmRejectMonit.onCancelClick = onCancel;
            confirmRejectMonit.Show(title, message);
        };

        PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(goBack);

        return true;
    }

	/// <summary>
	/// With a clip the timer is stopped, children hidden and OnOutroFinish called when the outro
	/// ends; without one this happens at once. The rest runs immediately in both cases.
	/// </summary>
	public override void Hide()
	{
		if (animationClip)
		{
			UIClipAnimation clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.OnFinished = delegate()
	        {
				if(promoTimer != null)
				{
					promoTimer.KillTimer();
				}
				SetThisVisible(false);
				OnOutroFinish();
			};
			clipAnimation.SetAnimationParams(animationClip, null, 0.0f, 1.1f);
			clipAnimation.Play();
		}
		else
		{
			if(promoTimer != null)
			{
				promoTimer.KillTimer();
			}
			SetThisVisible(false);
			OnOutroFinish();
		}

		// The 3D preview is destroyed and the mode reset so late product-list callbacks do
		// nothing.
		itemImage.gameObject.SetActive(false);
		GunPrefabLoaderToMenuScript.instance.DestroyWeaponHere(itemImage.gameObject);
		
		_currMode = Mode.none;
		UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();
	}
}
