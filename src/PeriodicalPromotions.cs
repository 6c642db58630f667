/*
 * Keeps timed store promotions in a lazily loaded static list mirrored in persistent storage. Each
 * promotion gets an ID from an incrementing counter, its fields are saved under that ID plus a
 * suffix, and the ID is appended to a comma-separated index that LoadCurrPromosFromPrefs reads
 * back. Every query first loads the list or purges expired entries, and purging deletes saved
 * keys, restores product store visibility and dispatches PROMO_CLEARED. The SetPromotion overloads
 * build on each other with events suppressed, so NEW_PROMO_ADDED fires once from the outermost
 * call; ConvertDeprecatedPromotions moves promotions saved under older per-product keys into this
 * scheme.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galnovia;

public static class PeriodicalPromotions
{
    #region STRUCTS
    public struct Events
	{
		public const string PROMO_CLEARED = "PeriodicalPromotions.IAP_PROMO_CLEARED";
        public const string NEW_PROMO_ADDED = "PeriodicalPromotions.NEW_PROMO_ADDED";
	}
    #endregion


    #region CONSTANTS
    //newly-written keys
    private const string ALL_PROMOS_KEYS_KEY = "PeriodicalPromotions.ALL_PROMOS_KEYS_KEY";
    /// <summary>
    /// Per-promotion IDs are this prefix plus the counter; the suffixes below are appended to that
    /// ID, for example PeriodicalPromo_3_duration.
    /// </summary>
    private const string BASE_PROMO_KEY = "PeriodicalPromo_";
    private const string PROMO_START_KEY = "_start";
    private const string PROMO_DURATION_KEY = "_duration";
    private const string BASE_GOODS_KEY = "_base";
    private const string PROMO_GOODS_KEY = "_promo";
    private const string BASE_IAP_KEY = "_baseIAP";
    private const string PROMO_IAP_KEY = "_promoIAP";
    private const string PROMOS_COUNTER_KEY = "PeriodPromoCounter";

    private const string KEYS_SEPARATOR = ",";

    //obsolete but important keys
    private const string PROMO_START_KEY_deprecated = "PeriodicalPromotions.iapPromotionStart_";
    /// <summary>
    /// Older per-product keys, suffixed with the product ID, read only by
    /// ConvertDeprecatedPromotions and deleted there.
    /// </summary>
    private const string PROMO_DURATION_KEY_deprecated = "PeriodicalPromotions.iapPromotionDuration_";
    private const string BASE_IAP_PRODUCT_ID_deprecated = "PeriodicalPromotions.iapBaseProductID_";
	#endregion
	
	#region FIELDS
    /// <summary>
    /// Cache of live promotions ordered by end time; null until first loaded, and set back to null
    /// to force a reload from storage.
    /// </summary>
    private static List<TimePromotionData> _currentPromotions;

    /// <summary>
    /// Read-then-increment source of promotion IDs; it starts at 1, so the first ID is
    /// PeriodicalPromo_1 and the stored value becomes 2.
    /// </summary>
    private static int Counter
    {
        get { return Galnovia.PersistentData.GetInt(PROMOS_COUNTER_KEY, 1, PersistentData.StartTrackMode.encrypted); }
        set { Galnovia.PersistentData.SetInt(PROMOS_COUNTER_KEY, value); }
    }
    #endregion



    #region GENERAL 
    /// <summary>
    /// Creates a promotion for the goods, or returns the existing one whose goods match by checksum
    /// and currency type, leaving its start and duration unchanged. Null goods or a non-positive
    /// duration yield null.
    /// </summary>
    public static TimePromotionData SetPromotion(TradableGoods promoTradableGoods, int durationSecs, bool sendEvent = true)
    {
        if (promoTradableGoods == null || durationSecs <= 0)
            return null;
        // Besides the duplicate check, this loads the cache if needed, which the Add below relies
        // on.
        TimePromotionData data = GetPromotionFor(promoTradableGoods);
        if (data != null)
            return data;

        string ID = BASE_PROMO_KEY + Counter++;
        // This start time is compared against the same local time in every expiry check.
        long currentTime = DailyChallengeController.localTime;
        data = new TimePromotionData(durationSecs, currentTime, ID, promoTradableGoods);

        // The ID saved under itself is the marker that loading and clearing test with HasKey.
        PersistentData.SetString(ID, ID);
        PersistentData.SetInt(ID + PROMO_DURATION_KEY, durationSecs);
        PersistentData.SetLong(ID + PROMO_START_KEY, currentTime);
        TradableGoods.Save(promoTradableGoods, ID + PROMO_GOODS_KEY);
        
        string currentKeys = Galnovia.PersistentData.GetString(ALL_PROMOS_KEYS_KEY, string.Empty);
        // Appends to the index: empty becomes PeriodicalPromo_1, then
        // PeriodicalPromo_1,PeriodicalPromo_2.
        Galnovia.PersistentData.SetString(ALL_PROMOS_KEYS_KEY, (currentKeys != string.Empty) ? (currentKeys + KEYS_SEPARATOR + ID) : ID);

        _currentPromotions.Add(data);
        // Keeps the cache ordered by end time after each insert.
        _currentPromotions.Sort(SortByStartTimeAscending);

        if (sendEvent)
            Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, data);

        return data;

    }

    /// <summary>
    /// Builds on the goods-only overload with its event suppressed, then attaches and saves the
    /// base goods so the promotion counts as a discount; the event fires once here.
    /// </summary>
    public static TimePromotionData SetPromotion(TradableGoods promoTradableGoods, TradableGoods baseTradableGoods, int durationSecs, bool sendEvent = true)
    {
        if (promoTradableGoods == null || baseTradableGoods == null || durationSecs <= 0)
            return null;
        TimePromotionData data = GetPromotionFor(promoTradableGoods);
        if (data != null)
            return data;

        data = SetPromotion(promoTradableGoods, durationSecs, false);
        if (data == null)
            return null;

        data.baseTradableGoods = baseTradableGoods;
        TradableGoods.Save(baseTradableGoods, data.ID + BASE_GOODS_KEY);

        if (sendEvent)
            Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, data);

        return data;

    }

    /// <summary>
    /// Only products already confirmed available can be promoted; the promo product ID is saved and
    /// the product is made visible in the store.
    /// </summary>
    public static TimePromotionData SetPromotion(PMProductInfo promoProductInfo, int durationSecs, bool sendEvent = true)
    {
        if (promoProductInfo == null || durationSecs <= 0) { return null; }
        if (!promoProductInfo.available) { return null; }

        TradableGoods promoTradableGoods = promoProductInfo.TradableGoods;
        TimePromotionData data = GetPromotionFor(promoTradableGoods);
        if (data != null)
            return data;

        data = SetPromotion(promoTradableGoods, durationSecs, false);
        if (data == null)
            return null;

        data.promoIAP_ID = promoProductInfo.productID;
        Galnovia.PersistentData.SetString(data.ID + PROMO_IAP_KEY, promoProductInfo.productID);
        promoProductInfo.visibleInStore = true;

        if (sendEvent)
            Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, data);
        return data;

    }

    /// <summary>
    /// Discount between two store products: both must be available, both IDs are saved, and the
    /// base product is hidden while the promo product is shown until ClearPromo swaps them back.
    /// </summary>
    public static TimePromotionData SetPromotion(PMProductInfo promoProductInfo, PMProductInfo baseProductInfo, int durationSecs, bool sendEvent = true)
    {
        if (promoProductInfo == null || baseProductInfo == null || durationSecs <= 0) { return null; }
        if (!promoProductInfo.available || !baseProductInfo.available) { return null; }
        TradableGoods promoTradableGoods = promoProductInfo.TradableGoods;
        TimePromotionData data = GetPromotionFor(promoTradableGoods);
        if (data != null)
            return data;
        TradableGoods baseTradableGoods = baseProductInfo.TradableGoods;

        data = SetPromotion(promoTradableGoods, baseTradableGoods, durationSecs, false);
        if (data == null)
            return null;

        data.promoIAP_ID = promoProductInfo.productID;
        data.baseIAP_ID = baseProductInfo.productID;
        Galnovia.PersistentData.SetString(data.ID + BASE_IAP_KEY, baseProductInfo.productID);
        Galnovia.PersistentData.SetString(data.ID + PROMO_IAP_KEY, promoProductInfo.productID);
        baseProductInfo.visibleInStore = false;
        promoProductInfo.visibleInStore = true;

        if (sendEvent)
            Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, data);

        return data;

    }

    /// <summary>
    /// Returns the first live promotion whose promo product ID matches, after loading or purging
    /// the cache; null if none matches.
    /// </summary>
    public static TimePromotionData GetIAPPromoByID(string productID)
    {
        if (_currentPromotions == null)
            LoadCurrPromosFromPrefs();
        else
            ClearAllFinishedPromos();

        for (int i = _currentPromotions.Count, j = 0; j < i; j++)
        {
            if (_currentPromotions[j].promoIAP_ID == productID)
                return _currentPromotions[j];
        }

        return null;
    }

    /// <summary>
    /// Matches on goods checksum and price currency type, so the same goods priced in another
    /// currency count as a separate promotion.
    /// </summary>
    private static TimePromotionData GetPromotionFor(TradableGoods tradableGoods)
    {
        if (_currentPromotions == null)
            LoadCurrPromosFromPrefs();
        else
            ClearAllFinishedPromos();

        for (int i = _currentPromotions.Count, j = 0; j < i; j++)
        {
            if (_currentPromotions[j].promoTradableGoods.Goods.Checksum == tradableGoods.Goods.Checksum &&
                _currentPromotions[j].promoTradableGoods.Price.CurrencyType == tradableGoods.Price.CurrencyType)
                return _currentPromotions[j];
        }

        return null;
    }

    /// <summary>
    /// Returns a copy, so callers can hold or iterate it while promotions are cleared.
    /// </summary>
    public static List<TimePromotionData> GetCurrPromos()
    {
        if (_currentPromotions == null)
            LoadCurrPromosFromPrefs();
        else
            ClearAllFinishedPromos();

        return new List<TimePromotionData>(_currentPromotions);
    }

    /// <summary>
    /// Rebuilds the cache from the index. IDs without a marker key are logged and skipped, and a
    /// missing duration or start reads as 0.
    /// </summary>
    private static void LoadCurrPromosFromPrefs()
    {
        _currentPromotions = new List<TimePromotionData>();
        if (Galnovia.PersistentData.HasKey(ALL_PROMOS_KEYS_KEY))
        {
            string allKeysString = Galnovia.PersistentData.GetString(ALL_PROMOS_KEYS_KEY, string.Empty);
            List<string> existingKeys = (allKeysString != string.Empty) ? new List<string>(allKeysString.Split(new string[] { KEYS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)) : new List<string>();

            if (existingKeys.Count > 0)
            {
                for (int i = 0; i < existingKeys.Count; ++i)
                {
                    string key = existingKeys[i];
                    if (PersistentData.HasKey(key))
                    {
                        int durationSecs = PersistentData.GetInt(key + PROMO_DURATION_KEY, 0, PersistentData.StartTrackMode.encrypted);
                        long startTime = PersistentData.GetLong(key + PROMO_START_KEY, 0, PersistentData.StartTrackMode.encrypted);

                        TimePromotionData data = new TimePromotionData(durationSecs, startTime, id: key,
                            promoTradableGoods: TradableGoods.LoadSaved(key + PROMO_GOODS_KEY),
                            baseTradableGoods: TradableGoods.LoadSaved(key + BASE_GOODS_KEY));

                        data.baseIAP_ID = PersistentData.GetString(key + BASE_IAP_KEY, string.Empty);
                        data.promoIAP_ID = PersistentData.GetString(key + PROMO_IAP_KEY, string.Empty);
                        _currentPromotions.Add(data);
                    }
                    else { DDebug.LogError("There should be a promo of id \"" + key + "\" but such key doesnt exist in PlayerPrefs"); }
                }
            }
        }
        // The list is non-null here, so this purges expired entries without loading again.
        ClearAllFinishedPromos();
        _currentPromotions.Sort(SortByStartTimeAscending);
    }

    /// <summary>
    /// Does nothing until PMPurchaseController.Instance exists, because both passes look up product
    /// infos.
    /// </summary>
    public static void ConvertDeprecatedPromotions()
    {
        if (PMPurchaseController.Instance == null)
            return;
        // Iterates a copy, so nulling the cache inside the loop does not disturb enumeration.
        List<TimePromotionData> promos = GetCurrPromos();
        foreach (TimePromotionData promo in promos)
        {
            
            if (promo.IsIAPPromo() && promo.IsDiscount())
            {
                // Base goods whose formatted price is BUY are replaced by the base product's
                // current goods and re-saved, and store visibility is set as in SetPromotion.
                if (promo.baseTradableGoods.Price.FormattedStringValue == "BUY")
                {
                    PMProductInfo baseInfo = PMPurchaseController.Instance.GetProductInfoForID(promo.baseIAP_ID);
                    PMProductInfo promoInfo = PMPurchaseController.Instance.GetProductInfoForID(promo.promoIAP_ID);

                    if (baseInfo != null)
                    {
                        TradableGoods baseTradableGoods = baseInfo.TradableGoods;
                        promo.baseTradableGoods = baseTradableGoods;
                        baseInfo.visibleInStore = false;
                        if (promoInfo != null) promoInfo.visibleInStore = true;
                        TradableGoods.Save(baseTradableGoods, promo.ID + BASE_GOODS_KEY);
                        // Forces the next query to reload from storage with the updated base
                        // goods.
                        _currentPromotions = null;
                        Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, promo);
                    }
                }
            }
            
        }

        foreach (PMProductInfo promo in PMPurchaseController.Instance.GetAllDefinedProducts())
        {
            // A start key under the old per-product scheme marks a promotion to migrate.
            if (PersistentData.HasKey(PROMO_START_KEY_deprecated + promo.productID))
            {
                int durationSecs = PersistentData.GetInt(PROMO_DURATION_KEY_deprecated + promo.productID, 0, PersistentData.StartTrackMode.encrypted);
                long startTime = PersistentData.GetLong(PROMO_START_KEY_deprecated + promo.productID, 0, PersistentData.StartTrackMode.encrypted);

                // Only a still-running promotion is recreated, keeping its original start time so
                // its end is unchanged; start 1000 with duration 600 migrates only before local
                // time 1600.
                if (startTime + durationSecs > DailyChallengeController.localTime)
                {
                    string baseID = PersistentData.GetString(BASE_IAP_PRODUCT_ID_deprecated + promo.productID, string.Empty);
                    PMProductInfo baseInfo = PMPurchaseController.Instance.GetProductInfoForID(baseID);
                        string ID = BASE_PROMO_KEY + Counter++;
                        PersistentData.SetString(ID, ID);
                        PersistentData.SetInt(ID + PROMO_DURATION_KEY, durationSecs);
                        PersistentData.SetLong(ID + PROMO_START_KEY, startTime);
                        TradableGoods.Save(promo.TradableGoods, ID + PROMO_GOODS_KEY);
                        TradableGoods.Save(baseInfo.TradableGoods, ID + BASE_GOODS_KEY);
                        PersistentData.SetString(ID + BASE_IAP_KEY, baseInfo.productID);
                        PersistentData.SetString(ID + PROMO_IAP_KEY, promo.productID);
                        baseInfo.visibleInStore = false;
                        promo.visibleInStore = true;

                        string currentKeys = PersistentData.GetString(ALL_PROMOS_KEYS_KEY, string.Empty);
                        PersistentData.SetString(ALL_PROMOS_KEYS_KEY, (currentKeys != string.Empty) ? (currentKeys + KEYS_SEPARATOR + ID) : ID);
                        _currentPromotions = null;
                        Evt<TimePromotionData>.Dispatch(Events.NEW_PROMO_ADDED, new TimePromotionData(durationSecs, startTime, ID, promo.TradableGoods, baseInfo.TradableGoods));
                }


                // Old keys are deleted whether or not the promotion was migrated, so each product
                // converts once.
                PersistentData.DeleteKey(PROMO_DURATION_KEY_deprecated + promo.productID);
                PersistentData.DeleteKey(PROMO_START_KEY_deprecated + promo.productID);
                PersistentData.DeleteKey(BASE_IAP_PRODUCT_ID_deprecated + promo.productID);
            }
        }
    }

    /// <summary>
    /// Clears every promotion whose end, start plus duration, is at or before local time; start
    /// 1000 with duration 3600 is cleared from 4600 on.
    /// </summary>
    private static void ClearAllFinishedPromos()
    {
        if (_currentPromotions == null)
        {
            GetCurrPromos();
            if (_currentPromotions == null)
            {
                DDebug.LogError("Attempt to clear finished promotions but current promotions are not available");
                return;
            }
        }

        int cachedCount = _currentPromotions.Count;
        // Walks backwards because ClearPromo removes entries from this list.
        for (int i = cachedCount - 1; i > -1; i--)
        {
            TimePromotionData currPromo = _currentPromotions[i];
            if ((currPromo.startTime + currPromo.durationSecs) <= DailyChallengeController.localTime)
                ClearPromo(currPromo);
        }
    }

    /// <summary>
    /// Deletes the saved data even for promotions not in the cache, but dispatches PROMO_CLEARED
    /// only for one that was removed from it.
    /// </summary>
    public static void ClearPromo(TimePromotionData promo)
    {
        if (promo == null)
            return;
        ClearPromoFromPrefs(promo.ID);

        bool knowWasImportant = false;
        if (_currentPromotions != null && _currentPromotions.Contains(promo))
        {
            _currentPromotions.Remove(promo);
            knowWasImportant = true;
        }
        
        // Store visibility is restored only for discounts between two products: the base product
        // reappears and the promo product is hidden.
        if (promo.promoIAP_ID != string.Empty)
        {
            if (PMPurchaseController.Instance != null)
            {
                if (promo.baseIAP_ID != string.Empty)
                {
                    PMProductInfo mainInfo = PMPurchaseController.Instance.GetProductInfoForID(promo.promoIAP_ID);
                    PMProductInfo baseInfo = PMPurchaseController.Instance.GetProductInfoForID(promo.baseIAP_ID);
                    if (baseInfo != null)
                        baseInfo.visibleInStore = true;
                    if (mainInfo != null)
                        mainInfo.visibleInStore = false;
                }
            } else { DDebug.LogError("Couldnt remove promo as ProductInfos are not available."); }
        }

        if (knowWasImportant)
        {
            Evt<TimePromotionData>.Dispatch(Events.PROMO_CLEARED, promo);
        }
    }

    /// <summary>
    /// Sub-keys are deleted only if the marker exists, while the ID is removed from the index
    /// either way; removing PeriodicalPromo_1 from PeriodicalPromo_1,PeriodicalPromo_2 leaves
    /// PeriodicalPromo_2.
    /// </summary>
    private static void ClearPromoFromPrefs(string key)
    {
        if (PersistentData.HasKey(key))
        {
            PersistentData.DeleteKey(key + PROMO_DURATION_KEY);
            PersistentData.DeleteKey(key + PROMO_START_KEY);
            TradableGoods.RemoveSave(key + PROMO_GOODS_KEY);
            TradableGoods.RemoveSave(key + BASE_GOODS_KEY);
            PersistentData.DeleteKey(key + BASE_IAP_KEY);
            PersistentData.DeleteKey(key + PROMO_IAP_KEY);
            PersistentData.DeleteKey(key);
        }
        string allKeysString = PersistentData.GetString(ALL_PROMOS_KEYS_KEY, string.Empty);
        if (allKeysString != string.Empty)
        {
            List<string> existingKeys = new List<string>(allKeysString.Split(new string[] { KEYS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries));
            if (existingKeys.Contains(key))
            {
                existingKeys.Remove(key);
                PersistentData.SetString(ALL_PROMOS_KEYS_KEY, string.Join(KEYS_SEPARATOR, existingKeys.ToArray()));
            }
        }

    }

    /// <summary>
    /// Orders by end time, start plus duration, not by start alone; it never returns 0, so equal
    /// end times compare as 1.
    /// </summary>
    private static int SortByStartTimeAscending(TimePromotionData a, TimePromotionData b)
    {
        return ((a.startTime + a.durationSecs) < (b.startTime + b.durationSecs)) ? -1 : 1;
    }
    #endregion



    #region PROMO VISUALIZATION

    /// <summary>
    /// Prefers the pack's first skin, else the first available skin of its first weapon gear; null
    /// when neither exists.
    /// </summary>
    public static WeaponSkin GetSkinForPromotion(VirtualGoodsPack goods)
    {
        if (goods == null)
            return null;

        if (goods.Skins.Length > 0)
        {
            return goods.Skins[0];
        }
        else
        {
            if (goods.Gears.Length > 0)
            {
                for (int i = 0; i < goods.Gears.Length; i++)
                {
                    if (goods.Gears[i] is WeaponItem)
                        return (goods.Gears[i] as WeaponItem).availableSkins[0];
                }

            }
        }

        return null;
    }

    /// <summary>
    /// Icon texture name of that skin, or empty when there is none.
    /// </summary>
    public static string GetPromoIconPath(VirtualGoodsPack goods)
    {
        if (goods == null)
            return string.Empty;

        WeaponSkin skin = GetSkinForPromotion(goods);
        return (skin) ? skin.iconTextureName : string.Empty;

    }

    /// <summary>
    /// Falls back in order: skin icon, the goods' custom icon path, the first gear with a non-empty
    /// icon path, then empty.
    /// </summary>
    public static string GetPromoIconPath(PMProductInfo product)
    {
        if (product == null) { return string.Empty; }
        TradableGoods tradableGoods = product.TradableGoods;
        string iconPath = GetPromoIconPath(tradableGoods.Goods);
        if (iconPath != string.Empty) { return iconPath; }

        if (!string.IsNullOrEmpty(product.TradableGoods.Goods.CustomIconPath))
        {
            return product.TradableGoods.Goods.CustomIconPath;
        }

        for (int i = 0; i < tradableGoods.Goods.Gears.Length; ++i)
        {
            if (!string.IsNullOrEmpty(tradableGoods.Goods.Gears[i].iconPath))
                return tradableGoods.Goods.Gears[i].iconPath;
        }

        return string.Empty;
    }
    #endregion

}

/// <summary>
/// One promotion's runtime record: timing, promo and optional base goods, and the store product
/// IDs, which stay empty for goods-only promotions.
/// </summary>
public class TimePromotionData
{
    #region FIELDS

    [HideInInspector] public int durationSecs;
    [HideInInspector] public long startTime;
    [HideInInspector] public TradableGoods promoTradableGoods;
    [HideInInspector] public TradableGoods baseTradableGoods;

    [HideInInspector] public string promoIAP_ID = string.Empty;
    [HideInInspector] public string baseIAP_ID = string.Empty;
    #endregion


    private string _id;
    

    public TimePromotionData(int durationSecs, long startTime, string id, TradableGoods promoTradableGoods, TradableGoods baseTradableGoods = null)
    {
        this.durationSecs = durationSecs;
        this.startTime = startTime;
        this.promoTradableGoods = promoTradableGoods;
        this.baseTradableGoods = baseTradableGoods;
        _id = id;
    }

    /// <summary>
    /// Set once in the constructor; it is also the storage key prefix for this promotion.
    /// </summary>
    public string ID { get { return _id; } }

    #region QUERIES
    /// <summary>
    /// True when a promo product ID was set by a product-info SetPromotion overload or loaded from
    /// storage.
    /// </summary>
    public bool IsIAPPromo()
    {
        return this.promoIAP_ID != string.Empty;
    }

    /// <summary>
    /// A promotion with base goods is a discount.
    /// </summary>
    public bool IsDiscount()
    {
        return baseTradableGoods != null;
    }

    public bool Contains(GearItem gear)
    {
        return promoTradableGoods.Contain(gear);
    }

    #endregion

}
