using UnityEngine;
using Galnovia;

/// <summary>
/// Hands over goods packs: for virtual currency (with the shortfall popup when the player can't
/// pay) and as the delivery of a paid product.
/// </summary>
public static class TradeSupport
{
	/// <summary>
	/// Pays the goods' price in coins (soft) or eagles (hard) and delivers the goods, then calls
	/// onBought. When the balance is short, the purchase popup offers the missing currency and the
	/// purchase is tried again once it is bought. Goods not priced in virtual currency are refused.
	/// </summary>
	public static void BuyGoodsForVirtualCurrencyWithWarnings(TradableGoods goods, System.Action onBought)
	{
		if (goods == null || goods.Goods == null || goods.Price == null)
		{
			DDebug.LogError("Attempt to buy empty goods for virtual currency", LogTags.inAppPurchases);
			return;
		}

		Currency currency = goods.Price.CurrencyType;
		if (currency != Currency.soft && currency != Currency.hard)
		{
			DDebug.LogError("Goods " + goods.GoodsName + " are not priced in virtual currency (" + currency + ")", LogTags.inAppPurchases);
			return;
		}

		bool currencyIsSoft = currency == Currency.soft;
		int price = Mathf.CeilToInt(goods.Price.Value);
		float balance = currencyIsSoft ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;

		if (balance < price)
		{
			PopupLoader.PopupDelegate<PurchasePopup> showShortfall = delegate(PurchasePopup purchasePopup)
			{
				purchasePopup.Show(price, currencyIsSoft, PurchasePopup.REASON_SPECIAL_OFFER, delegate
				{
					BuyGoodsForVirtualCurrencyWithWarnings(goods, onBought);
				});
			};
			PopupLoader.Instance.GetPopup<PurchasePopup>(showShortfall);
			return;
		}

		if (currencyIsSoft)
		{
			UserPreferences.SoftCurrency -= price;
		}
		else
		{
			UserPreferences.HardCurrency -= price;
		}

		AbsorbGoods(goods.Goods);
		PersistentData.Save();

		if (onBought != null)
		{
			onBought();
		}
	}

	/// <summary>
	/// Gives the player everything in the pack: both currencies, one of each gear and the skins
	/// (owned and unlocked).
	/// </summary>
	public static void AbsorbGoods(VirtualGoodsPack goods)
	{
		if (goods == null)
		{
			DDebug.LogError("Attempt to absorb null goods", LogTags.inAppPurchases);
			return;
		}

		if (goods.SoftCurrency > 0)
		{
			UserPreferences.SoftCurrency += goods.SoftCurrency;
		}
		if (goods.HardCurrency > 0)
		{
			UserPreferences.HardCurrency += goods.HardCurrency;
		}

		if (goods.Gears != null)
		{
			foreach (GearItem gear in goods.Gears)
			{
				if (gear != null)
				{
					PersistentDataAccessors.AddItemFree(gear, 1);
				}
			}
		}

		if (goods.Skins != null)
		{
			foreach (WeaponSkin skin in goods.Skins)
			{
				if (skin != null)
				{
					int amount = PersistentData.GetInt(skin.uniqueKey, 0, PersistentData.StartTrackMode.encrypted);
					PersistentData.SetInt(skin.uniqueKey, amount + 1, true);
					PersistentDataAccessors.UnlockSkin(skin.uniqueKey);
				}
			}
		}

		PersistentData.Save();
	}
}
