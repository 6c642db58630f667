/*
 * Static helpers read and write player progress in PersistentData: owned gear counts, equipped
 * slots, upgrade levels, rank, score multiplier and weapon skins. Ownership is an integer count
 * stored under the item's key. Free items and one-time free consumable grants are written lazily
 * the first time the count is read. Purchases pass through UserPreferences, then raise the stored
 * count, save and dispatch events. Upgrade timing is handed to DailyChallengeController under the
 * key itemKey + "_" + statName.
 */
using UnityEngine;
using System.Linq;
using AssetBundles;
using Galnovia;

public class PersistentDataAccessors
{
	public struct Events
	{
		/// <summary>
		/// Dispatched by EquipItemToSlot with the item key first and the slot second.
		/// </summary>
		public const string ITEM_EQUIPPED_TO_SLOT = "PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT";
	}

	#region generic items operations

	/// <summary>
	/// Reading has side effects. A stored count of zero turns into ownership when the price is 0
	/// (count set to 1). It also does so for a consumable with a freeConsumable grant not yet
	/// given, which is tracked by the "_free" flag. For example, with freeConsumable 3 the first
	/// check stores 3 and returns true. Once those are used up to 0, the flag stays set and the
	/// result is false.
	/// </summary>
	public static bool ItemIsBought(GearItem item)
	{
		bool itemIsBought = PersistentData.GetInt(item.itemKey) > 0;

		if (!itemIsBought)
		{
			if (item.Price == 0)
			{
				itemIsBought = true;
				PersistentData.SetInt(item.itemKey, 1);
				PersistentData.Save();
			}

			// Checking if free item is consumed or not
			bool isFreeConsumableConsumed = PersistentData.GetInt(item.itemKey + "_free") > 0 ? true : false ;

			if (item.consumable && item.freeConsumable > 0 && isFreeConsumableConsumed == false)
			{
				PersistentData.SetInt(item.itemKey + "_free", 1);
				itemIsBought = true;
				PersistentData.SetInt(item.itemKey, item.freeConsumable);
				PersistentData.Save();
			}
		}

		return itemIsBought;
	}

	/// <summary>
	/// Returns 0 and logs for a null or empty key; otherwise returns the stored count with no free
	/// grant applied.
	/// </summary>
	public static int AmounfOfItem(string itemKey)
	{
		if(string.IsNullOrEmpty(itemKey))
		{
			DDebug.LogError("item is null");
			return 0;
		}

		int amount = PersistentData.GetInt(itemKey);

		return amount;
	}

	/// <summary>
	/// Applies the same lazy grants as ItemIsBought but returns the count. When both grants apply,
	/// the freeConsumable amount overwrites the 1.
	/// </summary>
	public static int AmountOfItem(GearItem item)
	{
		if (item == null)
		{
			DDebug.LogError("item is null");
			return 0;
		}

		int amount = PersistentData.GetInt(item.itemKey);

		if (amount == 0)
		{
			if (item.Price == 0)
			{
				amount = 1;
				PersistentData.SetInt(item.itemKey, 1);
				PersistentData.Save();
			}

			// Checking if free item is consumed or not
			bool isFreeConsumableConsumed = PersistentData.GetInt(item.itemKey + "_free") > 0 ? true : false ;

			if (item.consumable && item.freeConsumable > 0 && isFreeConsumableConsumed == false)
			{
				PersistentData.SetInt(item.itemKey + "_free", 1);
				amount = item.freeConsumable;
				PersistentData.SetInt(item.itemKey, item.freeConsumable);
				PersistentData.Save();
			}
		}

		return amount;
	}

	/// <summary>
	/// Clears any promotion tied to this product ID. For a non-consumable promotion with a base
	/// IAP, it also hides that base product, but only if a purchase controller exists.
	/// Non-consumables are hidden and flagged true under their product ID, and one Save covers all
	/// writes.
	/// </summary>
	public static void AbsorbBoughtProduct(PMProductInfo product)
	{
		TimePromotionData promo = PeriodicalPromotions.GetIAPPromoByID(product.productID);
		if(promo != null)
		{
			PeriodicalPromotions.ClearPromo(promo);

			if(!string.IsNullOrEmpty(promo.baseIAP_ID) && !product.consumable && PMPurchaseController.Instance)
				PMPurchaseController.Instance.GetProductInfoForID(promo.baseIAP_ID).visibleInStore = false; 
		}

		TradeSupport.AbsorbGoods(product.TradableGoods.Goods);
		if (!product.consumable)
		{
			product.visibleInStore = false;
			PersistentData.SetBool(product.productID, true);
		}
		PersistentData.Save();
	}

	public static bool BuyItem(GearItem item)
	{
		if (UserPreferences.PurchaseItem(item))
		{
			// Hack intended to fix a bug not found:
			// If a a pooled item is promoted, has a purchase,
			// then is deleted, then created from pool, its
			// promotion marker is still on.
			if(item is WeaponItem)
			{
				item.AvailableInArsenal = true;
				var currentPromos = PeriodicalPromotions.GetCurrPromos();
				for(int i = currentPromos.Count - 1; i > -1; i--)
				{
					var promo = currentPromos[i];
					if(promo.Contains(item))
					{
						PeriodicalPromotions.ClearPromo(promo);
					}
				}
			}

			// Adds one to the stored count after payment succeeds. Weapons also have their
			// "weapon_" asset bundle preloaded.
			int amount = PersistentData.GetInt(item.itemKey);
			PersistentData.SetInt(item.itemKey, amount + 1);
			PersistentData.Save();
			if (item is WeaponItem)
			{
				AssetBundleManager.PreLoadAssetBundle("weapon_" + item.itemKey);
			}

			Evt<GearItem, string>.Dispatch("UserBuyItem", item, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	public static bool BuyItem(WeaponSkin item)
	{
		if (UserPreferences.PurchaseItem(item))
		{
			// Skins are counted under uniqueKey rather than itemKey.
			int amount = PersistentData.GetInt(item.uniqueKey);
			PersistentData.SetInt(item.uniqueKey, amount + 1);
			PersistentData.Save();

			Evt<WeaponSkin, string>.Dispatch("UserBuyItem", item, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	public static bool BuyPowerup(PowerupItem powerup)
	{
		// Affordability is compared with PowerupButton.boostUsePrice, then powerup.Price is
		// subtracted directly from hard currency.
		if (UserPreferences.HardCurrency >= PowerupButton.boostUsePrice)
		{
			UserPreferences.HardCurrency -= powerup.Price;
			Evt<GearItem>.Dispatch("itemHasBeenPurchased", powerup);

			int amount = PersistentData.GetInt(powerup.itemKey);
			powerup.AvailableInArsenal = true;
			PersistentData.SetInt(powerup.itemKey, amount + 1);
			PersistentData.Save();
			Evt<GearItem, string>.Dispatch("UserBuyItem", powerup, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	/// <summary>
	/// Grants without payment and dispatches no event.
	/// </summary>
	public static void AddItemFree(GearItem item, int amount = 1)
	{
		item.AvailableInArsenal = true;
		int amo = PersistentData.GetInt(item.itemKey);
		PersistentData.SetInt(item.itemKey, amo + amount);
		PersistentData.Save();
	}

	public static void UnlockAndWearGear(GearItem pGearItem)
	{
		var weapon = pGearItem as WeaponItem;
		// Acts only on weapons not yet owned: it grants one and puts it in the "pistol" slot.
		// Because ItemIsBought can grant a price-0 weapon itself, such a weapon is not equipped
		// here.
		if (weapon && !ItemIsBought(weapon))
		{
			AddItemFree(weapon);
			EquipItemToSlot("pistol", weapon.itemKey);
		}
	}

	public static void SetItemAmount(string itemKey, int amount)
	{
		PersistentData.SetInt(itemKey, amount);
		PersistentData.Save();
	}

	public static bool ConsumeItem(GearItem item)
	{
		int amount = PersistentData.GetInt(item.itemKey);
		// At zero nothing is written and false is returned, so the count never goes negative.
		if (amount > 0)
		{
			PersistentData.SetInt(item.itemKey, amount - 1);
			PersistentData.Save();
			Evt<GearItem>.Dispatch("consumeItem", item);
			return true;
		}

		return false;
	}

	public static void SetItemAsNotBought(GearItem item)
	{
		// Deleting the key makes a price-0 item count as owned again on the next read. The "_free"
		// flag is kept, so a free consumable grant does not return.
		PersistentData.DeleteKey(item.itemKey);
		PersistentData.Save();
	}

	public static string GetEquippedItemInSlot(string slot)
	{
		// Slots are plain-text entries keyed by slot name; an empty string means nothing is
		// equipped.
		return PersistentData.GetString(slot, string.Empty, PersistentData.StartTrackMode.notEncrypted);
	}

	public static bool ItemIsEquippedInSlot(string slot, string key)
	{
		// key must not be null, since Equals is called on it.
		return key.Equals(PersistentData.GetString(slot, string.Empty, PersistentData.StartTrackMode.notEncrypted));
	}

	public static void EquipItemToSlot(string slot, string key)
	{
		Debug.Log(StackTraceUtility.ExtractStackTrace());
		PersistentData.SetString(slot, key, false);
		PersistentData.Save();

		// Listeners are notified only after the new slot value is saved.
		Evt<string, string>.Dispatch(Events.ITEM_EQUIPPED_TO_SLOT, key, slot);
	}

	public static void EquipItemToPrimarySlot(string key)
	{
		// The primary slot is stored under "pistol".
		EquipItemToSlot("pistol", key);
	}

	public static void EquipItemToSecondarySlot(string key)
	{
		// The secondary slot is stored under "weapon".
		EquipItemToSlot("weapon", key);
	}

	public static void RemoveItemFromSlot(string slot, string key)
	{
		// Deletes the whole slot entry.
		PersistentData.DeleteKey(slot);
		PersistentData.Save();
	}

	#endregion

	#region upgrades

	public static int IsItemUpgraded(GearItem item, string statName)
	{
		// Returns the upgrade level, which is 0 when never upgraded. Item "a" with stat "b" is
		// read from "a_b".
		string itemKey = item.itemKey + "_" + statName;
		return PersistentData.GetInt(itemKey);
	}

	public static void AcceptUpgradeDelivery(GearItem item, string statName)
	{
		string itemKey = item.itemKey + "_" + statName;
		DailyChallengeController.RemoveOngoingUpgrade(itemKey, true);
	}

	public static bool IsWaitingForUpgradeDelivery(GearItem item, string statName)
	{
		string itemKey = item.itemKey + "_" + statName;
		return DailyChallengeController.IsUpgrading(itemKey, true);
	}

	public static long TimeUntilUpgradeDelivery(GearItem item, string statName)
	{
		string itemKey = item.itemKey + "_" + statName;
		return DailyChallengeController.GetTimeUntilUpgradeDelivery(itemKey);
	}

	public static void DivideCurrentTimeUntilUpgradeDelivery(GearItem item, string statName)
	{
		string itemKey = item.itemKey + "_" + statName;

		// The current level is what DailyChallengeController uses to set the new remaining time.
		int currentUpgradeLevel = IsItemUpgraded(item, statName);

		DailyChallengeController.SetNewTimeUntilUpgradeDelivery(itemKey, currentUpgradeLevel);
	}

	public static void StartUpgradeDelivery(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel)
	{
		string itemKey = item.itemKey + "_" + statName;

		// Delivery time depends on the item and the requested level.
		int time = DailyChallengeController.GetUpgradeDeliveryTimeFor(item, upgradeLevel);

		DailyChallengeController.StartUpgradeDelivery(itemKey, time);
	}

	public static void BuyInstantUpgradeDelivery(GearItem item, string statName)
	{
		string itemKey = item.itemKey + "_" + statName;
		DailyChallengeController.BuyInstantUpgradeDelivery(itemKey);
	}

	public static bool UpgradeItem(GearItem item, string statName, GearItemUpgrade upgrade)
	{
		if (UserPreferences.PurchaseUpgrade(upgrade))
		{
			string itemKey = item.itemKey + "_" + statName;

			// Raises the level by one after payment. A level of 2 becomes 3, and 3 is sent with
			// the event.
			int amount = PersistentData.GetInt(itemKey) + 1;
			PersistentData.SetInt(itemKey, amount);
			PersistentData.Save();

			Evt<GearItem, string, GearItemUpgrade, int>.Dispatch("UserUpgradeItem", item, statName, upgrade, amount);
			return true;
		}

		return false;
	}
		
	#endregion

	public static int UserMilitaryRank
	{
		get
		{
			// Read from storage on every access; each set saves immediately.
			return PersistentData.GetInt("militaryRank");
		}

		set
		{
			PersistentData.SetInt("militaryRank", value);
			PersistentData.Save();
		}
	}

	public static void SetScoreMultiplier(float value)
	{
		PersistentData.SetFloat("scoreMult", value);
		PersistentData.Save();
	}

	public static float ScoreMultiplier()
	{
		// Defaults to 1 when no multiplier is stored.
		return PersistentData.GetFloat("scoreMult", 1f);
	}

	/// <summary>
	/// Gets the equipped skin.
	/// </summary>
	/// <returns>The equipped skin.(string)</returns>
	/// <param name="weaponKey">Weapon key.</param>
	public static string GetEquippedSkin(string weaponKey)
	{
	 	// Skin choices are stored encrypted under "skin_" plus the weapon key.
	 	return PersistentData.GetString("skin_" + weaponKey, string.Empty, PersistentData.StartTrackMode.encrypted);
	}

	/// <summary>
	/// Gets the equipped skin item.(WeaponSkin).
	/// </summary>
	/// <returns>The equipped skin item.</returns>
	/// <param name="weapon">Weapon.</param>
	public static WeaponSkin GetEquippedSkinItem(WeaponItem weapon)
	{
		// With no stored choice, the weapon's first available skin is returned, or null if it has
		// none. A stored choice missing from availableSkins also gives null.
		string selectedSkinName = GetEquippedSkin (weapon.itemKey);
		if(string.IsNullOrEmpty(selectedSkinName))
		{
			return weapon.availableSkins.FirstOrDefault();
		}
		if(!string.IsNullOrEmpty(selectedSkinName))
		{
			foreach(var value in weapon.availableSkins)
			{
				if(value.uniqueKey == selectedSkinName)
				{
					return value;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Sets the equipped skin.
	/// </summary>
	/// <param name="weaponKey">Weapon key.</param>
	/// <param name="skinKey">Skin key.</param>
	public static void SetEquippedSkin(string weaponKey, string skinKey)
	{
		// Equipping a skin also unlocks it.
		PersistentData.SetString("skin_" + weaponKey, skinKey, true);
		UnlockSkin (skinKey);
		PersistentData.Save();
	}

	/// <summary>
	/// Determines whether this skin key is locked.
	/// </summary>
	/// <returns>Locked state.(bool).</returns>
	/// <param name="skinKey">Skin key.</param>
	public static bool IsSkinLocked(string skinKey)
	{
		// A missing entry reads as 1, so every skin counts as locked until UnlockSkin stores 0.
		// The key has no separator before skinKey.
		return PersistentData.GetInt("skin_is_locked" + skinKey, 1) > 0;
	}

	/// <summary>
	/// Unlocks the skin.
	/// Unlock skin.
	/// </summary>
	public static void UnlockSkin(string skinKey)
	{
		PersistentData.SetInt("skin_is_locked" + skinKey, 0);
		PersistentData.Save();
	}
}
