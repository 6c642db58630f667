/*
 * Describes one purchasable store product set up in the inspector: its tab, button prefab,
 * tradable goods and product IDs. Saved overrides for store visibility and goods currency amounts
 * are kept under keys built from a fixed prefix plus productID. Store callbacks fill the
 * real-money price through FillWithProduct, and Clone yields a copy whose goods and price are
 * rebuilt from clones.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;
using Galnovia.IAPs;

[System.Serializable]
public class PMProductInfo
{
    #region CONSTANTS

    private const string VISIBLE_IN_STORE_KEY = "PMProductInfo.VisibleInStore.";
    private const string SOFT_VALUE_KEY = "PMProductInfo.SoftValue.";
    private const string HARD_VALUE_KEY = "PMProductInfo.HardValue.";
    #endregion

    #region INSPECTOR SET FIELDS 

    [SerializeField] public PMPurchaseController.TabType tabType;
    [SerializeField] public GameObject buttonPrefab;
    [SerializeField] private TradableGoods _TradableGoods;
    [SerializeField] private string productIDForIOS = string.Empty;
    [SerializeField] private string productIDForAndroid = string.Empty;
    [SerializeField] private string _name = "item pack";
    [SerializeField] private bool visible = true;
    [SerializeField] public bool consumable = true;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Returns the Android ID field; it is the key suffix for every saved setting in this class.
    /// </summary>
    public string productID
    {
        get
        {
            return this.productIDForAndroid;
        }
    }

    /// <summary>
    /// Persists the amount first, then applies it to the live goods, so LoadSavedGoodsConfig
    /// restores it on a later run.
    /// </summary>
    public void SaveGoodsHardCurrency(float value)
    {
        ObscuredPrefs.SetFloat(HARD_VALUE_KEY + this.productID, value);
        this._TradableGoods.Goods.HardCurrency = value;
    }
    public void SaveGoodsSoftCurrency(float value)
    {
        ObscuredPrefs.SetFloat(SOFT_VALUE_KEY + this.productID, value);
        this._TradableGoods.Goods.SoftCurrency = value;
    }
    /// <summary>
    /// The current amounts serve as defaults, so a product with nothing saved keeps its inspector
    /// values.
    /// </summary>
    public void LoadSavedGoodsConfig()
    {
        this._TradableGoods.Goods.HardCurrency = ObscuredPrefs.GetFloat(HARD_VALUE_KEY + this.productID, this._TradableGoods.Goods.HardCurrency);
        this._TradableGoods.Goods.SoftCurrency = ObscuredPrefs.GetFloat(SOFT_VALUE_KEY + this.productID, this._TradableGoods.Goods.SoftCurrency);
    }

    public bool visibleInStore
    {
        // Falls back to the inspector visible flag until a value has been saved for this product.
        get { return PersistentData.GetBool(VISIBLE_IN_STORE_KEY + productID, visible); }
        set { PersistentData.SetBool(VISIBLE_IN_STORE_KEY + productID, value); }
    }
    public bool VisibleInPromotionPopup {
        // Boosts products show in the promotion popup even when hidden from the store.
        get { return visibleInStore || tabType == PMPurchaseController.TabType.Boosts; }
    }
    public string name { get { return _name; } }

    public TradableGoods TradableGoods { get { return _TradableGoods; } }

    //for safety reasons all products are initialized as unavailable and than are marked as available in the callback
    public bool available { get; set; }
    #endregion

    #region FILLER

    /// <summary>
    /// Marks the price as real currency and copies the store's raw and formatted price strings,
    /// symbol and currency code.
    /// </summary>
    public void FillWithProduct(StoreItemVO product)
    {
        _TradableGoods.Price.CurrencyType = Currency.real;
        _TradableGoods.Price.StringValue = product.price;
        _TradableGoods.Price.CurrencySymbol = product.currencySymbol;
        _TradableGoods.Price.FormattedStringValue = product.formattedPrice;
        _TradableGoods.Price.CurrencyCode = product.currencyCode;
    }
    #endregion

    #region CLONING
    /// <summary>
    /// available is copied too; the goods and price are rebuilt from their own Clone calls instead
    /// of sharing the original TradableGoods.
    /// </summary>
    public PMProductInfo Clone()
    {
        return new PMProductInfo()
        {
            productIDForIOS = this.productIDForIOS,
            productIDForAndroid = this.productIDForAndroid,
            _name = this._name,
            tabType = this.tabType,
            buttonPrefab = this.buttonPrefab,
            visible = this.visible,
            consumable = this.consumable,
            available = this.available,
            _TradableGoods = new TradableGoods(this._TradableGoods.Goods.Clone(), this._TradableGoods.Price.Clone())
        };
    }
    #endregion


}
