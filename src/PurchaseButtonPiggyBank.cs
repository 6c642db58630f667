/*
 * Drives the purchase button for a piggy bank offer, whose contents are whatever PiggyBank has
 * gathered so far. On Awake it takes the goods pack for the piggy product from
 * PMPurchaseController, fills it with the gathered currencies and gear, and saves it under a fixed
 * key. It also registers a listener that empties PiggyBank once that product is bought. OnEnable
 * refreshes the three stash labels, and SetTradableGoods rebuilds and re-saves the pack before it
 * shows the price.
 */
using System.Collections.Generic;
using UnityEngine;


#region purchase button piggy bank
public class PurchaseButtonPiggyBank : PurchaseButtonBase {
    [SerializeField]
    private UILabel stashedCoins;
    [SerializeField]
    private UILabel stashedEagles;
    [SerializeField]
    private UILabel stashedBoosts;
    [SerializeField]
    private UILabel price;
    [SerializeField]
    private UIButtonDelegate infoButton;
    
    [SerializeField]
    private GearItem adrenalineGear;
    [SerializeField]
    private GearItem medkitGear;
    [SerializeField]
    private GearItem grenadeGear;
        
    private const string piggyProductId = "mobi.galnovia.gunreloaded.piggybank";
    private const string piggyProductSaveKey = "piggyBank.productSaveKey";
    VirtualGoodsPack piggyGoodsPack;

    public override void Awake() {

        base.Awake(); 
        infoButton.onClickHandler = OnInfoButtonClicked;
        
        // piggyGoodsPack must be set here, before SetStashedProduct, because that method writes
        // straight into it.
        piggyGoodsPack = PMPurchaseController.Instance.GetProductInfoForID(piggyProductId).TradableGoods.Goods;
        SetStashedProduct();
        // The listener fires for every successful purchase, and only the piggy product's id
        // empties the bank.
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", (info, data) =>
        {

            if (info.productID == piggyProductId) {
                PiggyBank.EmptyPiggyBank();
            }

        });
    }

    void OnEnable() {
        SetStashedValues();
    }

    void OnDestroy() {
        
    }

    public void SetStashedValues() {
        
        stashedCoins.text = PiggyBank.SoftCurrencyGathered.ToString();
        stashedEagles.text = PiggyBank.HardCurrencyGathered.ToString();
        // The boosts label shows one total for all three gear counts: 2 adrenalines, 1 grenade and
        // 3 medkits show "6".
        stashedBoosts.text = (PiggyBank.AdrenalinesGathered + PiggyBank.GrenadesGathered + PiggyBank.MedkitsGathered).ToString();

    }

    private void SetStashedProduct() {
        
        piggyGoodsPack.SoftCurrency = PiggyBank.SoftCurrencyGathered;
        piggyGoodsPack.HardCurrency = PiggyBank.HardCurrencyGathered;
        
        // Holds one entry per gathered item, grouped as adrenalines, then grenades, then medkits;
        // a count of zero or less adds nothing.
        var gear = new List<GearItem>();
        for (int i = PiggyBank.AdrenalinesGathered; i > 0; i--) {
            gear.Add(adrenalineGear);
        }
        for (int i = PiggyBank.GrenadesGathered; i > 0; i--) {
            gear.Add(grenadeGear);
        }
        for (int i = PiggyBank.MedkitsGathered; i > 0; i--) {
            gear.Add(medkitGear);
        }
        
        piggyGoodsPack.Gears = gear.ToArray();
        
        // Saved only after currencies and gear are both written, so the stored pack matches the
        // current stash.
        VirtualGoodsPack.Save(piggyGoodsPack, piggyProductSaveKey);
    }
    
    
    void OnInfoButtonClicked() {
        
        PopupLoader.PopupDelegate<ConfirmMonit> callback = ((confirmMonit) =>
        {
            confirmMonit.Show(Localization.Get("piggyBankInfoHeader", true), Localization.Get("piggyBankInfoDesc", true), false);
        });
        // The callback runs once the popup is loaded and fills it with the localized info header
        // and description.
        PopupLoader.Instance.GetPopup<ConfirmMonit>(callback, null);

    }

    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods) {
        _buttonID = buttonID;

        SetStashedProduct();
        
        price.gameObject.SetActive(true);
        // The placeholder price string "BUY" is replaced with localized text; any other string is
        // shown as it is.
        price.text = tradableGoods.Price.FormattedStringValue == "BUY" ? Localization.Get("buy", true) : tradableGoods.Price.FormattedStringValue;
    }
}
#endregion
