/*
 * Keeps a process-wide list of discounted weapons in static state, with a parallel list of price
 * percentages kept index-aligned. SetWeaponPromo adds a weapon unless it is already listed, its
 * percent is outside 1–100, or the player owns it, and makes it the current promo; the first
 * accepted promo also subscribes to purchase events. Buying a promo weapon removes it from both
 * lists and makes the last remaining entry current, or -1 when none remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponArsenalPromoManager : MonoBehaviour
{
	private static List<WeaponItem> _promoWeapons = new List<WeaponItem>();

	/// <summary>
	/// Price as a percent of full price, so 100 means no discount.
	/// </summary>
	private static List<int> _promoWeaponsPricePercent = new List<int>();

	/// <summary>
	/// -1 means no current promo; the getters check this before touching the lists.
	/// </summary>
	private static int _currPromoIndex = -1;

	private static List<GearItem> _boughtWeapons;

	private static bool _purchaseEventSet = false;

	public static void SetWeaponPromo(WeaponItem weaponItem, int pricePercent)
    {
		if (_promoWeapons.IndexOf(weaponItem) <= -1)
        {
			if (pricePercent > 0 && pricePercent <= 100)
            {
				if (!IsWeaponAlreadyBought(weaponItem))
                {
					if (!_purchaseEventSet)
                    {
						EvtBase<EvtDelegate<GearItem, string>>.Register("UserBuyItem", OnUserBuyItem);
						_purchaseEventSet = true;
					}
					_promoWeapons.Add(weaponItem);
					_promoWeaponsPricePercent.Add(pricePercent);
					_currPromoIndex = _promoWeapons.Count - 1;
				}
			}
		}
    }

	public static void ClearAllPromos()
	{
		_promoWeapons = new List<WeaponItem>();
		_promoWeaponsPricePercent = new List<int>();
		_currPromoIndex = -1;
	}

	public static bool IsAnyPromo()
	{
		return _currPromoIndex > -1;
	}

	public static bool IsPromoFor(GearItem gearItem)
    {
		if (_currPromoIndex < 0)
        {
			return false;
		}
		var promoWeapon = GetPromoWeapon();
		if (gearItem.itemKey == promoWeapon.itemKey)
        {
			return true;
		}
		return false;
	}

	public static WeaponItem GetPromoWeapon()
    {
		if (_currPromoIndex < 0)
		{
			return null;
		}
		ValidatePromoIndex();
		return _promoWeapons[_currPromoIndex];
	}

	public static int GetPromoPercentOff()
    {
		if (_currPromoIndex < 0)
		{
			return 0;
		}
		// E.g. a stored price percent of 70 gives 30 percent off.
		return 100 - GetPromoPricePercent();
	}

	public static int GetPromoPricePercent()
    {
		if (_currPromoIndex < 0)
        {
			return 100;
		}
		ValidatePromoIndex();
		return _promoWeaponsPricePercent[_currPromoIndex];
	}

	private static void ValidatePromoIndex()
    {
		// Pulls a stale index back into range, e.g. index 3 with two promos left becomes 1.
		_currPromoIndex = Mathf.Clamp(_currPromoIndex, 0, _promoWeapons.Count - 1);
	}

	private static bool IsWeaponAlreadyBought(WeaponItem weapon)
    {
		if (_boughtWeapons == null)
        {
			// Fetched once, then kept current by OnUserBuyItem rather than asked for again.
			_boughtWeapons = EquipmentManager.Instance.GetBoughtWeapons();
		}
		foreach (var weaponItem in _boughtWeapons)
        {
			if (weaponItem.itemKey == weapon.itemKey)
            {
				return true;
			}
		}
		return false;
	}

	private static void OnUserBuyItem(GearItem item, string transactionSource)
    {
		if (!(item is WeaponItem))
        {
			return;
		}
		// _boughtWeapons was already filled by IsWeaponAlreadyBought before this handler was first
		// registered.
		if (_boughtWeapons.IndexOf(item) < 0)
        {
			_boughtWeapons.Add(item);
		}
		
		var indexOfPromo = _promoWeapons.IndexOf(item as WeaponItem);
		if (indexOfPromo > -1)
        {
			_promoWeapons.RemoveAt(indexOfPromo);
			_promoWeaponsPricePercent.RemoveAt(indexOfPromo);
			// The current promo moves to the newest remaining entry, not to the next one after the
			// removed one.
			_currPromoIndex = _promoWeapons.Count - 1;
		}
	}
}
