/*
 * Shows a timed special-offer popup that pairs a promotional store product with its base product,
 * after checking that both carry the same gear and that the player still lacks some of it or it is
 * consumable. Show fills the labels, a 3D gear preview and the countdown. If store prices are not
 * yet known, it asks the purchase controller for products and finishes the price text in
 * OnAvailableProductsReceived. The confirm button starts a purchase whose success and failure
 * listeners are registered for each attempt and removed by either outcome or by Hide. Hide kills
 * the timer, hides the children and ends the popup through OnOutroFinish.
 */
using System.Collections;
using System.Collections.Generic;
using Galnovia.AnimEngine;
using UnityHelpers;
using UnityEngine;

public class PromotionPopup : AbstractSingletonPopup<PromotionPopup>
{
    public GameObject confirmButtonGO;
    public GameObject rejectButtonGO;
    public GameObject softCurrencyGO;
    public GameObject hardCurrencyGO;
    public UIText confirmButtonText;
    public UIText goldLabel;
    public UIText eaglesLabel;
    public UIText weaponLabel1;
    public UIText weaponLabel2;
    public UIText headerText;
    public UIText previousPriceText;
    public UIText currentPriceText;
    public UIText promoNameText;
    public UIText timerText;
    public UITexture itemImage;
    public PromoTimer promoTimer;
    public AnimationClip animationClip;

    private int _promoPrice;
    /// <summary>
    /// Product the confirm button buys. It is set only after the popup has displayed, and while it
    /// is null a click just hides the popup.
    /// </summary>
    private PMProductInfo _productToBuy;
    private PMProductInfo _baseProduct;
    /// <summary>
    /// Kept so OnAvailableProductsReceived can register the promotion again with the same length
    /// once prices arrive.
    /// </summary>
    private int _promoDuration;
    /// <summary>
    /// Yellow for highlighted numbers in the label markup; the labels switch back to white after
    /// it.
    /// </summary>
    private static readonly Color HIGHLIGHT_COLOR = new Color32(243, 210, 32, 255);

    public override void Init()
    {
        base.Init();
        // Closing without buying reports a canceled result to analytics through OnPromoPromoQuit.
        rejectButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = OnPromoPromoQuit;
    }

    public void OnDestroy()
    {
        // Drops every listener this popup may still hold, including the products-received
        // listener, which no other method here removes.
        UnregisterEvents();
    }

    private void OnPromoPromoQuit()
    {
        Hide();
        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.canceled);
    }

    /// <summary>
    /// Returns false without displaying anything when duration is not positive, a product is null,
    /// either product has no gear, or their goods differ.
    /// </summary>
    public virtual bool Show(PMProductInfo baseProduct, PMProductInfo promoProduct, int duration)
    {
        if (duration <= 0)
            return false;

        if (baseProduct == null || promoProduct == null)
            return false;

        GearItem[] gears = promoProduct.TradableGoods.Goods.Gears;
        if (gears.Length < 1 || baseProduct.TradableGoods.Goods.Gears.Length < 1)
            return false;

        if (!promoProduct.TradableGoods.Goods.AreGoodsTheSame(baseProduct.TradableGoods.Goods))
            return false;

        // Stays true only when every gear is already bought and none is consumable, in which case
        // the popup is skipped. For example, one bought sword plus one consumable grenade sets it
        // to false, and the popup goes on.
        bool notAcquiredAnyOfGE = true;
        for (int i = 0; i < gears.Length; i++)
        {
            if (!PersistentDataAccessors.ItemIsBought(gears[i]) || gears[i].consumable)
            {
                notAcquiredAnyOfGE = false;
            }
        }
        if (notAcquiredAnyOfGE)
            return false;

        // The base popup receives the same three arguments, and ShowDequeuedPopup expects them
        // back in this order.
        if (!base.Show(true, baseProduct, promoProduct, duration))
            return false;

        if (!DisplayPopup())
        {
            // When the popup object is gone, OnOutroFinish still runs, so the failed show is
            // closed out the same way a hide would be.
            OnOutroFinish();
            return false;
        }

        _promoDuration = duration;
        _productToBuy = promoProduct;
        _baseProduct = baseProduct;
        // Records the promotion. The returned data supplies the timer start and length and, when
        // present, the icon path used below. When the timer expires, the promotion is cleared and
        // the popup hides.
        var promoData = PeriodicalPromotions.SetPromotion(promoProduct, baseProduct, duration, true);
        if (promoData != null && promoTimer != null)
        {
            promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, timerText.mainLabel, PromoTimer.DisplayMode.labeled, () =>
            {
                PeriodicalPromotions.ClearPromo(promoData);
                Hide();
            });
        }

        string goldItem;
        string eaglesItem;
        // Currency rows appear only when the pack has soft currency; the hard amount is shown with
        // them even if it is zero.
        if (_productToBuy.TradableGoods.Goods.SoftCurrency > 0)
        {
            softCurrencyGO.SetActive(true);
            hardCurrencyGO.SetActive(true);

            // These are the markup versions for the second weapon label: the highlighted amount,
            // then the white localized currency name.
            goldItem = "[" + HIGHLIGHT_COLOR.ToHexString() + "]+" + _productToBuy.TradableGoods.Goods.SoftCurrency + "[" + Color.white.ToHexString() + "] " + Localization.Get("coins");
            eaglesItem = "[" + HIGHLIGHT_COLOR.ToHexString() + "]+" + _productToBuy.TradableGoods.Goods.HardCurrency + "[" + Color.white.ToHexString() + "] " + Localization.Get("eagles");

            goldLabel.text = "+" + _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
            eaglesLabel.text = "+" + _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
        }
        else
        {
            softCurrencyGO.SetActive(false);
            hardCurrencyGO.SetActive(false);

            goldItem = eaglesItem = string.Empty;
        }

        int gearIndex = 0;
        // Only the first gear is described and previewed; the check above guarantees there is at
        // least one.
        GearItem item = gears[gearIndex];

        // Weapons add the localized max-power text and a highlighted MaxWeaponPower after the
        // name; other gear shows the name alone.
        SetLabel(weaponLabel1, item.LocalizedName + (item is WeaponItem ? " " + Localization.Get("promoMaxPower") + " [" + HIGHLIGHT_COLOR.ToHexString() + "]" +(item as WeaponItem).MaxWeaponPower : string.Empty));
        SetLabel(weaponLabel2, goldItem + " " + eaglesItem);

        SetLabel(promoNameText, item.LocalizedName + " GOLDEN PACK");

        // The available flags tell whether store prices are known. Otherwise placeholders go up
        // and the price text waits for the product list.
        if (promoProduct.available && baseProduct.available)
        {
            DisplayServerDependentData();
        }
        else
        {
            headerText.text = Localization.Get("promoSpecialActionPack");
            previousPriceText.text = string.Empty;
            currentPriceText.text = string.Empty;
            confirmButtonText.text = Localization.Get("buy");

            //WAIT FOR RESPONSE
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            // The listener registered above remains until OnDestroy; OnAvailableProductsReceived
            // fills in the prices when this request answers.
            PMPurchaseController.Instance.RequestAvailableProducts();
        }

        if (promoData != null)
        {
            // The icon path only decides whether a preview is built. It comes from the stored
            // promotion when one was recorded, and from the product otherwise.
            DisplayGear(promoData.promoTradableGoods.Goods.CustomIconPath, item, PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods));
        }
        else
        {
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(promoProduct), item, PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods));
        }

        SetPackConfirmButtonActions();
        return true;
    }

    /// <summary>
    /// Grows an object from a quarter of its scale back to full, by 4% per fixed update. Since
    /// 1.04^36 is about 4.1, this takes 36 steps; the exact starting scale is then restored to undo
    /// the overshoot.
    /// </summary>
    private IEnumerator AnimateGameObject(GameObject obj)
    {
        var starScale = obj.transform.localScale;
        obj.transform.localScale /= 4;
        while (obj.transform.localScale.magnitude < starScale.magnitude)
        {
            obj.transform.localScale *= 1.04f;
            yield return new WaitForFixedUpdate();
        }
        obj.transform.localScale = starScale;
    }

    private void DisplayServerDependentData()
    {
        // The header shows the base price as a percentage of the promo price: base 10 and promo 5
        // give 200%. The int cast drops any fraction.
        headerText.text = ((int)(_baseProduct.TradableGoods.Price.Value / _productToBuy.TradableGoods.Price.Value * 100)) + "% " + Localization.Get("promoValue");
        previousPriceText.text = _baseProduct.TradableGoods.Price.FormattedStringValue;
        currentPriceText.text = _productToBuy.TradableGoods.Price.FormattedStringValue;
        confirmButtonText.text = Localization.Get("buy") + " " + _productToBuy.TradableGoods.Price.FormattedStringValue;
    }

    private void SetPackConfirmButtonActions()
    {
        // Each click plays a blink on the button, and the purchase starts only when the blink
        // finishes.
        confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            UISpriteBlink uiSpriteBlink = confirmButtonGO.SafeComponent<UISpriteBlink>();
            uiSpriteBlink.OnFinished = () =>
            {
                if (_productToBuy != null)
                {
                    PopupLoader.PopupDelegate<SimpleMonit> showSimple =
                        simpleMonit => simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"));
                    PopupLoader.Instance.GetPopup(showSimple);

                    // Result listeners are added for each attempt and removed by either result
                    // handler or by Hide.
                    EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
                    EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

                    PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName(), string.Empty);
                }
                else
                {
                    Hide();
                }
            };
            uiSpriteBlink.SetAnimationParams(confirmButtonGO, 0f, 0);
            uiSpriteBlink.Play();
        };
    }

    private void UnregisterPurchaseEvents()
    {
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
    }
    private void UnregisterEvents()
    {
        UnregisterPurchaseEvents();
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
    }

    /// <summary>
    /// Runs for any product-list reply while registered. The products argument is ignored, and the
    /// stored pair's available flags decide the outcome. On success the prices are written, the
    /// promotion is registered again and the timer is set from the returned data.
    /// </summary>
    private void OnAvailableProductsReceived(System.Collections.Generic.List<PMProductInfo> products)
    {
        if (_baseProduct.available && _productToBuy.available)
        {
            DisplayServerDependentData();

            var promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            if (promoData != null && promoTimer != null)
            {
                promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, timerText.mainLabel, PromoTimer.DisplayMode.labeled, () =>
                {
                    PeriodicalPromotions.ClearPromo(promoData);
                    Hide();
                });
            }
        }
        else
            DDebug.LogError("Some IAPs requested for promotion are not available in the store: " + _baseProduct.productID + " " + _productToBuy.productID, LogTags.defaultTag);
    }

    /// <summary>
    /// On success, the progress notice is replaced by a confirmation naming the product, and the
    /// popup closes.
    /// </summary>
    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.PopupDelegate<ConfirmMonit> showConfirm =
            confirmMonit => confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader"), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"));
        PopupLoader.Instance.GetPopup(showConfirm);

        Hide();
    }

    /// <summary>
    /// On failure, the store message is shown and the popup stays open with its confirm button
    /// still wired, so another attempt is possible.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.PopupDelegate<ConfirmMonit> showConfirm =
            confirmMonit => confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message);
        PopupLoader.Instance.GetPopup(showConfirm);
    }

    private bool DisplayPopup()
    {
        // A destroyed Unity object compares equal to null, so a popup destroyed before showing
        // reports failure instead of touching its components.
        if (this == null)
        {
            return false;
        }

        // Without a clip the popup simply appears; with one, the intro plays and calls
        // OnIntroFinish when done.
        if (animationClip)
        {
            UIClipAnimation showAnim = gameObject.SafeComponent<UIClipAnimation>();
            showAnim.SetAnimationParams(animationClip, null, 0, 1.1f, true);
            showAnim.OnFinished = OnIntroFinish;
            showAnim.Play();
        }

        SetThisVisible(true);

        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
            audioSource.Play();

        return true;
    }

    private void DisplayGear(string gearName, GearItem gear, WeaponSkin skin)
    {
        // No preview is built when no icon path is known. The path itself is only logged, and the
        // preview comes from the gear cast to WeaponItem.
        if (!string.IsNullOrEmpty(gearName))
        {
            Debug.Log("=====!=!=====PromoPopu " + gearName);
            GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(itemImage.gameObject, gear as WeaponItem, 2.5f, WeaponPreviewType.Offical, skin, WeaponSkinType.FULL);
            StartCoroutine(AnimateGameObject(itemImage.gameObject));
        }
    }

    /// <summary>
    /// Receives the values given to base.Show. Anything other than three entries is ignored, and
    /// the third entry must be a boxed int or the cast throws.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 3)
        {
            Show(showParams[0] as PMProductInfo, showParams[1] as PMProductInfo, (int)showParams[2]);
        }
    }

    private void SetLabel(UIText label, string text)
    {
        SetLabel(label, text, Color.white);
    }

    /// <summary>
    /// Color markup is prefixed to the text, and every set replays the grow-in animation on the
    /// label.
    /// </summary>
    private void SetLabel(UIText label, string text, Color color)
    {
        label.text = "[" + color.ToHexString() + "]" + text;
        StartCoroutine(AnimateGameObject(label.gameObject));
    }

    /// <summary>
    /// Toggles only the direct children, so the popup's own object stays active and can still run
    /// coroutines and receive callbacks while hidden.
    /// </summary>
    public virtual void SetThisVisible(bool value)
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).gameObject.SetActive(value);
    }

    /// <summary>
    /// Shows a confirm/reject prompt with the given callbacks. The returned value is true in every
    /// case and does not reflect the player's choice.
    /// </summary>
    private bool DisplayConfirmationPopup(string title, string message, System.Action<GameObject> onConfirm = null, System.Action<GameObject> onCancel = null)
    {
        bool result = true;

        PopupLoader.PopupDelegate<ConfirmRejectMonit> showPopup =
            confirmRejectMonit => { confirmRejectMonit.onConfirmClick = onConfirm; confirmRejectMonit.onCancelClick = onCancel; confirmRejectMonit.Show(title, message); };
        PopupLoader.Instance.GetPopup(showPopup);

        return result;
    }

    public override void Hide()
    {
        // With a clip, the same clip plays with its last flag false, and the timer kill, hiding
        // and outro wait until it ends.
        if (animationClip)
        {
            UIClipAnimation hideAnim = gameObject.SafeComponent<UIClipAnimation>();
            hideAnim.OnFinished = () =>
            {
                if (promoTimer != null)
                    promoTimer.KillTimer();

                SetThisVisible(false);
                OnOutroFinish();
            };
            hideAnim.SetAnimationParams(animationClip, null, 0, 1.1f, false);
            hideAnim.Play();
        }
        else
        {
            if (promoTimer != null)
                promoTimer.KillTimer();

            SetThisVisible(false);
            OnOutroFinish();
        }

        // Purchase listeners and the progress notice are removed at once, even while the hide
        // animation is still running.
        UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();
    }
}
