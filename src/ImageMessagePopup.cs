/*
 * Queued popup that shows a DeltaDNA image message in one of four forms: plain, an IAP product
 * buy, an IAP promo with base and promo prices, or one gear sold for in-game currency at a
 * percentage of its price. Each Show overload first calls the base Show(true, params) and stops
 * with false if that refuses; ShowDequeuedPopup later rebuilds the call from that saved array. A
 * successful Show resets the fields, parents the message object under this popup, attaches the
 * action handler, may start a timed promotion in PeriodicalPromotions, and calls DisplayPopup,
 * which fetches the message resources and fills the confirm button once they arrive. Purchase
 * result events are subscribed only when the IAP buy action runs, and are dropped in Hide and
 * OnDestroy. Gear promos write the promo price into the gear's Price, and the original is put back
 * on cancel, rejection, failed buying or success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ImageMessagePopup : AbstractSingletonPopup<ImageMessagePopup>
{
    /// <summary>
    /// Its true-type font is copied onto the message's confirm button once the resources arrive.
    /// </summary>
    [SerializeField] private UILabel _LabelWithFont;

    // Current showing image message
    private DeltaDNA.ImageMessage _imageMessage;

    // Engage params for deltadna, won't be used if used for game views
    private DeltaEngageParams _engageParams;

    // When image message was closed
    private System.Action _onFinish;

    // Product to be able to buy
    private PMProductInfo _productToBuy;

    // Base product to show to compare the new image message product with
    private PMProductInfo _baseProduct;

    // Gear with special in game price
    private GearItem _singlePromoGear;
    /// <summary>
    /// -1 until a gear promo sets it; ResetData returns it to -1.
    /// </summary>
    private int _singleGearPromoPrice = -1;
    private int _singleGearOriginalPrice;

    // Promotion data allows us to handle the promotion for special offer, in case if ime message is closed
    // while promotion duration is not over
    private TimePromotionData _timePromotionData;

    /// <summary>
    /// Needed only when the promotion has to wait until the store products arrive; the deferred
    /// handlers read it.
    /// </summary>
    private int _promoDuration;

    public void OnDestroy()
    {
        UnregisterEvents();
    }

    private void UnregisterEvents()
    {
        UnregisterPurchaseEvents();
    }

    private void UnregisterPurchaseEvents()
    {
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
    }

    #region Overrides

    /// <summary>
    /// The array length picks the overload: 1 gives a plain message, 3 an IAP product with
    /// duration, and 4 either a base/promo product pair (when the second item is a PMProductInfo)
    /// or a gear with percent and duration. A null array or any other length shows nothing, and the
    /// (int) casts require boxed ints at those positions.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null)
        {
            if (showParams.Length == 1)
            {
                Show(showParams[0] as DeltaDNA.ImageMessage);
            }
            else if (showParams.Length == 3)
            {
                Show(showParams[0] as DeltaDNA.ImageMessage, showParams[1] as PMProductInfo, (int) showParams[2],
                    false, false);
            }
            else if (showParams.Length == 4)
            {
                if (showParams[1] is PMProductInfo) {
                    Show(showParams[0] as DeltaDNA.ImageMessage, showParams[1] as PMProductInfo, 
                        showParams[2] as PMProductInfo, (int) showParams[3]);
                } else {
                    Show(showParams[0] as DeltaDNA.ImageMessage, showParams[1] as GearItem, 
                        (int) showParams[2], (int) showParams[3]);
                }
            }
        }
    }

    #endregion

    #region Public methods

    // Show simple image message
    public virtual bool Show(DeltaDNA.ImageMessage imgMessage)
    {
        // The base call decides whether the popup may show now; on false no field is touched.
        if (!Show(true, new object[] { imgMessage }))
        {
            return false;
        }

        ResetData();
        _imageMessage = imgMessage;
        _imageMessage.GameObject.transform.parent = transform;
        // A link action closes the popup; other action types get no handling here.
        _imageMessage.OnAction += obj =>
        {
            if (obj.ActionType == "link")
            {
                Hide();
            }
        };
        
        DisplayPopup();
        return true;
    }

    // Show image message with Buy IAP action
    public virtual bool Show(DeltaDNA.ImageMessage imgMessage, PMProductInfo product, int promoDuration,
        bool dontRegister = false, bool dontSetPeriodicalPromo = false)
    {
        // The product needs at least one gear; the Length check reads TradableGoods.Goods.Gears,
        // so that chain must be non-null.
        if (product == null || product.TradableGoods.Goods.Gears.Length < 1)
        {
            return false; // Special offer where IAP is used doesn't support any gears to show
        }
        GearItem[] goods = product.TradableGoods.Goods.Gears;

        // If all gears are bought we can't create special offer of items we all already have
        bool boughtAll = true;
        // boughtAll stays true only when every gear is owned and not consumable; three owned gears
        // with one consumable still allow the offer.
        for (int i = 0; i < goods.Length; i++)
        {
            if (!PersistentDataAccessors.ItemIsBought(goods[i]) || goods[i].consumable)
            {
                boughtAll = false;
            }
        }

        if (boughtAll)
        {
            return false;
        }

        // dontRegister lets the promo overload, which already registered with its own four
        // parameters, skip a second registration.
        if (!dontRegister && !Show(true, new object[] {imgMessage, product, promoDuration}))
        {
            return false;
        }

        ResetData();
        _imageMessage = imgMessage;
        _productToBuy = product;
        _imageMessage.GameObject.transform.parent = transform;
        _imageMessage.OnAction += HandleBuyIAPAction;

        // A single-price promotion is set right away only if the store has delivered products;
        // otherwise the duration is saved, the refresh is requested, and
        // OnAvailableProductsReceivedForSuggestion sets it later.
        if (!dontSetPeriodicalPromo && promoDuration > 0)
        {
            if (!PMPurchaseController.AvailableProductsReceived)
            {
                _promoDuration = promoDuration;

                EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",
                    OnAvailableProductsReceivedForSuggestion);

                // For not showing special event update the products by getting new from server
                PMPurchaseController.Instance.RequestAvailableProducts();
            }
            else
            {
                PeriodicalPromotions.SetPromotion(product, promoDuration, true);
            }
        }

        DisplayPopup();
        return true;
    }

    // Show image message with special promotion, two iap prices will be shown on Buy button
    public virtual bool Show(DeltaDNA.ImageMessage imgMessage, PMProductInfo baseProduct, PMProductInfo promoProduct, int promoDuration = 0)
    {
        // Registering with all four parameters lets ShowDequeuedPopup rebuild this exact call; the
        // inner IAP Show then runs with duration 0 and both flags set, so it neither registers
        // again nor starts a single-price promotion.
        if (!Show(true, new object[] {imgMessage, baseProduct, promoProduct, promoDuration}))
        {
            return false;
        }

        // ImageMessagePopup has been already registered in Show above, thus we have no need to register this time overriding the behavior of iap Show
        // method above
        bool res = Show(imgMessage, promoProduct, 0, true, true);
        // The inner Show can refuse when no gear is left to sell, and the registration made above
        // is then undone.
        if (!res)
        {
            // if something happened and iap image message wasn't shown - unregister popup
            UnregisterThisPopupDisplayed();
            return false;
        }

        // Assigned after the inner Show, because its ResetData clears _baseProduct.
        _baseProduct = baseProduct;

        // Same deferral as the IAP overload, but the promotion pairs the promo product with the
        // base product and uses OnAvailableProductsReceivedForPromo.
        if (promoDuration > 0)
        {
            if (!PMPurchaseController.AvailableProductsReceived)
            {
                _promoDuration = promoDuration;

                EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",
                    OnAvailableProductsReceivedForPromo);

                // For not showing special event update the products by getting new from server
                PMPurchaseController.Instance.RequestAvailableProducts();
            }
            else
            {
                PeriodicalPromotions.SetPromotion(promoProduct, baseProduct, promoDuration, true);
            }
        }

        return true;
    }

    // Show image message where price of weapon in game currency is changed
    public virtual bool Show(DeltaDNA.ImageMessage imgMessage, GearItem gear, int promoPercent, int promoDuration)
    {
        if (gear == null)
        {
            return false;
        }

        if (!Show(true, new object[] {imgMessage, gear, promoPercent, promoDuration}))
        {
            return false;
        }

        ResetData();
        _imageMessage = imgMessage;
        if (_imageMessage.GameObject != null)
        {
            _imageMessage.GameObject.transform.parent = transform;
        }

        _singleGearOriginalPrice = gear.Price;
        // promoPercent is the share of the price charged: a price of 250 at 40 gives (int)(250 *
        // 0.4) = 100, and 100 keeps the full price.
        if (promoPercent == 100)
        {
            _singleGearPromoPrice = _singleGearOriginalPrice;
        }
        else
        {
            _singleGearPromoPrice = (int) (gear.Price * (promoPercent / 100f)); // discount
        }

        _singlePromoGear = gear;
        _imageMessage.OnAction += HandleBuyInGameCurrencyAction;

        if (promoDuration > 0)
        {
            // Builds a one-gear pack priced at the promo value in the gear's soft or hard
            // currency; a weapon uses its default skin sprite as the pack icon.
            VirtualGoodsPack vgp = new VirtualGoodsPack();
            vgp.Gears = new[] {gear};
            if (gear is WeaponItem) {
                vgp.CustomIconPath = (gear as WeaponItem).defaultSkinSpriteName;
            }

            Price promoPrice = new Price();
            promoPrice.Value = _singleGearPromoPrice;
            promoPrice.CurrencyType = gear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard;
            TradableGoods tradablePromoGoods = new TradableGoods(vgp, promoPrice);

            if (promoPercent != 100)
            {
                // The original-price goods get a cloned pack and price with the value set back to
                // the gear's full price, and both goods are passed to PeriodicalPromotions.
                vgp = vgp.Clone();
                promoPrice = promoPrice.Clone();
                promoPrice.Value = gear.Price;
                TradableGoods tradableOriginalGoods = new TradableGoods(vgp, promoPrice);
                _timePromotionData = PeriodicalPromotions.SetPromotion(tradablePromoGoods,
                    tradableOriginalGoods, promoDuration, true);
            }
            else
            {
                // At 100% there is no lower price, so only the promo goods are registered.
                _timePromotionData = PeriodicalPromotions.SetPromotion(tradablePromoGoods, promoDuration, true);
            }
        }

        DisplayPopup();
        return true;
    }

    /// <summary>
    /// Runs after the deferred store refresh: it sets the single-price promotion and, if the
    /// message is already on screen, writes the formatted store price into the confirm button.
    /// </summary>
    private void OnAvailableProductsReceivedForSuggestion(List<PMProductInfo> products)
    {
        if (_productToBuy != null)
        {
            PeriodicalPromotions.SetPromotion(_productToBuy, _promoDuration, true);
            if (_imageMessage.IsShowing())
            {
                _imageMessage.SetConfirmButtonLabel(_productToBuy.TradableGoods.Price.FormattedStringValue,
                    Currency.none);
            }
        }
    }
    
    /// <summary>
    /// Pair version: needs both products, and puts the base and promo formatted prices on the
    /// button in real currency.
    /// </summary>
    private void OnAvailableProductsReceivedForPromo(List<PMProductInfo> products)
    {
        if (_productToBuy != null && _baseProduct != null)
        {
            PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            if (_imageMessage.IsShowing())
            {
                _imageMessage.SetConfirmButtonPrices(_baseProduct.TradableGoods.Price.FormattedStringValue,
                    _productToBuy.TradableGoods.Price.FormattedStringValue, Currency.real);
            }
        }
    }

    private bool DisplayPopup()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // popup destroyed before this call shows nothing.
        if (this == null) // Object is destroyed, we don't want to show any popup where
        {
            return false;
        }

        gameObject.SetActive(true);
        // These handlers run only after FetchResources finishes. On success the intro is finished,
        // the message is shown, and the confirm button is filled: IAP prices only if the store
        // products are already known (otherwise the deferred handlers fill them), and gear prices
        // as one value or as an original/promo pair.
        _imageMessage.OnDidReceiveResources += () =>
        {
            OnIntroFinish();
            _imageMessage.Show();

            if (_LabelWithFont != null)
            {
                _imageMessage.SetConfirmButtonFont(_LabelWithFont.trueTypeFont);
            }

            if (_productToBuy != null)
            {
                if (PMPurchaseController.AvailableProductsReceived)
                {
                    if (_baseProduct == null)
                    {
                        _imageMessage.SetConfirmButtonLabel(_productToBuy.TradableGoods.Price.FormattedStringValue,
                            Currency.none);
                    }
                    else
                    {
                        _imageMessage.SetConfirmButtonPrices(_baseProduct.TradableGoods.Price.FormattedStringValue,
                            _productToBuy.TradableGoods.Price.FormattedStringValue, Currency.real);
                    }
                }
            }
            else if (_singlePromoGear != null)
            {
                Currency c = _singlePromoGear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard;
                // Equal prices (promoPercent 100) show one value; a discount shows original and
                // promo side by side.
                if (_singleGearPromoPrice == _singleGearOriginalPrice) {
                    _imageMessage.SetConfirmButtonLabel(_singleGearPromoPrice.ToString(), c);
                } else {
                    _imageMessage.SetConfirmButtonPrices(_singleGearOriginalPrice.ToString(), _singleGearPromoPrice.ToString(), c);
                }
            }
        };

        // On fetch failure the outro is finished before Hide, which finishes it once more.
        _imageMessage.OnDidFailToReceiveResources += obj =>
        {
            OnOutroFinish();
            Hide();
        };

        // Dismissal reports the promo as cancelled and restores the gear price before hiding.
        _imageMessage.OnDismiss += obj =>
        {
            OnSpecialPromoQuit();
            Hide();
        };

        _imageMessage.FetchResources();
        return true;
    }

    /// <summary>
    /// Only a message still showing is closed and its object destroyed; the reference is then
    /// cleared, so a second Hide skips that block. Purchase events are dropped and the popup
    /// deactivated on every call.
    /// </summary>
    public override void Hide()
    {
        if (_imageMessage != null && _imageMessage.IsShowing())
        {
            _imageMessage.Close();
            if (_imageMessage.GameObject != null)
            {
                Destroy(_imageMessage.GameObject);
            }
            _imageMessage = null;
            
        }

        UnregisterPurchaseEvents();
        gameObject.SetActive(false);
        OnOutroFinish();
    }

    #endregion

    #region Overrides

    protected override void OnIntroFinish()
    {
        base.OnIntroFinish();
    }

    protected override void OnOutroFinish()
    {
        base.OnOutroFinish();
    }

    #endregion
    
    #region Actions

    /// <summary>
    /// Shows an in-progress monit and hides only the message object, then subscribes to the
    /// purchase result events before starting the purchase, so the result handlers are in place
    /// when the store reports back.
    /// </summary>
    private void HandleBuyIAPAction(DeltaDNA.ImageMessage.EventArgs imageMessageArgs)
    {
        if (_productToBuy != null)
        {
            // We need to be sure, that product is not null, so let's show simple monit and not set anything yet
            PopupLoader.PopupDelegate<SimpleMonit> action = simpleMonit =>
            {
                // Hide this popup
                SetImageMessageGOActive(false);

                simpleMonit.Show(Localization.Get("operationInProgressHeader"),
                    Localization.Get("operationInProgressDescription"), false);
            };

            PopupLoader.Instance.GetPopup(action);

            EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS",
                OnPurchaseSuccess);
            EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED",
                OnPurchaseFailed);

            PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName());
        }
    }

    /// <summary>
    /// Writes the promo price into the gear before the money check and the popups that read
    /// gear.Price; every exit path (close, reject, failed BuyItem, success) writes the original
    /// price back.
    /// </summary>
    private void HandleBuyInGameCurrencyAction(DeltaDNA.ImageMessage.EventArgs imageMessageArgs)
    {
        if (_singlePromoGear != null)
        {
            _singlePromoGear.Price = _singleGearPromoPrice;
            if (UserPreferences.HasMoneyForItem(_singlePromoGear))
            {
                PopupLoader.PopupDelegate<ConfirmationPopup> action =
                    popup =>
                    {
                        // The popup is hidden before the confirmation shows, so the dismiss
                        // handler does not run for this path.
                        Hide();
                        popup.Show(_singlePromoGear, () =>
                        {
                            if (PersistentDataAccessors.BuyItem(_singlePromoGear))
                            {
                                OnPromoItemBought();
                            }
                            else
                            {
                                _singlePromoGear.Price = _singleGearOriginalPrice;
                            }
                        }, () =>
                        {
                            _singlePromoGear.Price = _singleGearOriginalPrice;
                        });
                    };

                PopupLoader.Instance.GetPopup(action);
            }
            else
            {
                // Without enough currency, a PurchasePopup for the promo price is shown first; its
                // confirm opens the same ConfirmationPopup flow as the branch above.
                PopupLoader.PopupDelegate<PurchasePopup> action =
                    purchasePopup =>
                    {
                        Hide();
                        EvtDelegate onClose = () =>
                        {
                            _singlePromoGear.Price = _singleGearOriginalPrice;
                        };
                        EvtDelegate onConfirm = () =>
                        {
                            EvtDelegate onReject = () =>
                            {
                                _singlePromoGear.Price = _singleGearOriginalPrice;
                            };
                            EvtDelegate onSuccess = () =>
                            {
                                if (PersistentDataAccessors.BuyItem(_singlePromoGear))
                                {
                                    OnPromoItemBought();
                                }
                                else
                                {
                                    _singlePromoGear.Price = _singleGearOriginalPrice;
                                }
                            };

                            PopupLoader.PopupDelegate<ConfirmationPopup> action2 = popup =>
                            {
                                popup.Show(_singlePromoGear, onSuccess, onReject);
                            };

                            PopupLoader.Instance.GetPopup(action2);
                        };

                        purchasePopup.Show(_singlePromoGear.Price, _singlePromoGear.CurrencyTypeIsSoft, "SPECIAL_OFFER",
                            onConfirm, onClose);
                    };
                PopupLoader.Instance.GetPopup(action);
            }
        }
    }

    /// <summary>
    /// Gives the gear for free, equips a weapon in the "weapon" slot, restores the list price,
    /// clears the timed promotion and reports success to analytics.
    /// </summary>
    private void OnPromoItemBought()
    {
        if (_singlePromoGear != null)
        {
            PersistentDataAccessors.AddItemFree(_singlePromoGear);
            if (_singlePromoGear is WeaponItem) {
                PersistentDataAccessors.EquipItemToSlot("weapon", _singlePromoGear.itemKey);
            }
            _singlePromoGear.Price = _singleGearOriginalPrice;
        }

        // If special offer for item is bought we need to clear the periodical promo
        PeriodicalPromotions.ClearPromo(_timePromotionData);

        // Engage was started because of special offer, send result now success
        Evt<GameAnalytics.ActionResult>.Dispatch(
            "GameAnalytics.SpecialPromoResult",
            GameAnalytics.ActionResult.success);
    }

    private void OnSpecialPromoQuit()
    {
        if (_singlePromoGear != null)
        {
            _singlePromoGear.Price = _singleGearOriginalPrice;
        }

        // Engage was started because of special offer, send result now canceled
        Evt<GameAnalytics.ActionResult>.Dispatch(
            "GameAnalytics.SpecialPromoResult",
            GameAnalytics.ActionResult.canceled);
    }

    /// <summary>
    /// The work runs inside the ConfirmMonit delegate, so events are dropped and the progress monit
    /// hidden only once the confirm monit is ready. A non-consumable base product is then hidden
    /// from the store.
    /// </summary>
    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> action = (confirmMonit) =>
        {
            UnregisterPurchaseEvents();
            PopupLoader.Instance.HidePopup<SimpleMonit>();

            // Special offer won't be visible for any other purchase, since no period is set
            if (_baseProduct != null && !_baseProduct.consumable)
            {
                _baseProduct.visibleInStore = false;
            }

            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader"),
                productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"));
            // Hide the special offer popup and popup competion was set before, we can now hide it
            Hide();
        };
        
        PopupLoader.Instance.GetPopup(action);
    }

    /// <summary>
    /// Same sequence as on success, but it shows the store's failure message and changes no
    /// product.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> action = (confirmMonit) =>
        {
            UnregisterPurchaseEvents();
            PopupLoader.Instance.HidePopup<SimpleMonit>();
            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message);
            // Hide the special offer popup and popup competion was set before, we can now hide it
            Hide();
        };
        
        PopupLoader.Instance.GetPopup(action);
    }

    #endregion

    /// <summary>
    /// Hides only the message object; the popup itself stays active behind the monit.
    /// </summary>
    private void SetImageMessageGOActive(bool value)
    {
        if (_imageMessage.GameObject != null)
        {
            _imageMessage.GameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Each Show calls this before filling the fields, so values left from a previous message don't
    /// carry into the next one; _imageMessage is assigned separately by the caller.
    /// </summary>
    private void ResetData()
    {
        _timePromotionData = null;
        _productToBuy = null;
        _baseProduct = null;
        _singlePromoGear = null;
        _singleGearPromoPrice = -1;
        _singleGearOriginalPrice = 100;
        _promoDuration = 0;
    }
}
