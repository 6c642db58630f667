/*
 * Pairs a goods pack with its price and saves, loads or removes both under one shared key,
 * delegating to the static methods of VirtualGoodsPack and Price. Loading treats both parts
 * missing as nothing saved and exactly one missing as damaged data.
 */
using System;
using UnityEngine;


[System.Serializable]
public class TradableGoods
{
    #region FIELDS
    [SerializeField] private VirtualGoodsPack _goods;
    [SerializeField] private Price _price;
    #endregion

    #region CONSTRUCTOR
    /// <summary>
    /// Null arguments are logged but still stored, so the object exists with a missing part.
    /// </summary>
    public TradableGoods(VirtualGoodsPack goods, Price price)
    {
        if (goods == null || price == null)
        {
            DDebug.LogError(string.Format("TradableGoods object created with null data. VirtualGoodsPack = {0} and Price = {1}", goods, price));
        }
        _goods = goods;
        _price = price;
    }
    #endregion

    #region QUERIES
    public VirtualGoodsPack Goods { get { return _goods; } }
    public Price Price { get { return _price; } set { _price = value; } }
    /// <summary>
    /// Empty when there is no goods pack.
    /// </summary>
    public string GoodsName { get { if (_goods != null) { return _goods.PackName; } else { return string.Empty; } } }
    #endregion

    #region STATIC METHODS
    public static void RemoveSave(string key)
    {
        VirtualGoodsPack.RemoveSave(key);
        Price.RemoveSave(key);
    }

    /// <summary>
    /// A null argument is logged and nothing is written.
    /// </summary>
    public static void Save(TradableGoods tradableGoods, string key)
    {
        if (tradableGoods == null)
        {
            DDebug.LogError("Attempt to save null Tradable goods");
            return;
        }
        VirtualGoodsPack.Save(tradableGoods.Goods, key);
        Price.Save(tradableGoods.Price, key);
    }

    /// <summary>
    /// Both parts missing returns null silently; one missing is logged and also returns null, so
    /// callers get either a complete pair or null.
    /// </summary>
    public static TradableGoods LoadSaved(string key)
    {
        VirtualGoodsPack goods = VirtualGoodsPack.LoadSaved(key);
        Price price = Price.LoadSaved(key);
        if (goods == null && price == null)
            return null;
        else if (goods == null || price == null)
        {
            DDebug.LogError("Attampt to load damaged Tradable Goods with key: " + key + ". Price = \"" + price + "\" VirtualGoodsPack = \"" + goods + "\"");
            return null;
        }
        return new TradableGoods(goods, price);
    }
    #endregion

    #region QUERIES
    public bool Contain(GearItem gear)
    {
        return _goods.Contains(gear);
    }
    #endregion
}
