/*
 * Keeps one analytics object alive across scene loads and subscribes its handlers to named game
 * events in Start. In-app purchase prices are turned into a float through a divisor table keyed by
 * currency code. It also records, in lastResumeTime, the realtime clock reading each time the
 * application comes back from pause.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class EasyAnalyticsInit : MonoSingleton<EasyAnalyticsInit>
{
	public string GAID = "YOUR_GA_TRACKING_ID";
	public string startScreenName = "MainMenu";
	public float playTime = 0f;

	public float lastResumeTime = 0f;

	/// <summary>
	/// Divisors keyed by ISO currency code that NormalizePrice applies to a store price; for
	/// example a price of 200 in JPY becomes 200 / 100 = 2. Lookups use the dictionary's default
	/// ordinal comparer, so codes must match the case used here.
	/// </summary>
	public Dictionary<string, double> firstTierValues = new Dictionary<string, double> {
		{ "USD", 0.99 }, { "CAD", 0.99 }, { "MXN", 13 }, { "AUD", 0.99 }, { "NZD", 1.29 },
		{ "JPY", 100 }, { "EUR", 0.89 }, { "CHF", 1 }, { "NOK", 7 }, { "GBP", 0.69 },
		{ "DKK", 7 }, { "SEK", 7 }, { "CNY", 6 }, { "SGD", 1.28 }, { "HKD", 8 },
		{ "TWD", 30 }, { "RUB", 33 }, { "TRY", 1.79 }, { "INR", 55 }, { "IDR", 9500 },
		{ "ILS", 3.9 }, { "ZAR", 7.99 }, { "SAR", 3.69 }, { "AED", 3.69 }
	};

	void Awake()
	{
		// Keeps the object, and with it every Evt registration made in Start, when a new scene
		// loads.
		DontDestroyOnLoad(this.gameObject);
	}

	void Start()
	{
		// Each handler's parameter list must match the generic arguments of the Evt type it is
		// registered through, or the line will not compile.
		Evt<GearItem, string, GearItemUpgrade, int>.Register("UserUpgradeItem", UserUpgradedItem);
		Evt<GearItem, string>.Register("UserBuyItem", UserBoughtItem);
		Evt<PMProductInfo, int>.Register("UserSpentMoney", UserSpentMoney);
		Evt<WeaponSkin>.Register("UserBuySkin", UserBoughtSkin);
		Evt<Task, int>.Register("UserSkipTask", UserSkipTask);
		Evt<int>.Register("RevivedPlayer", RevivedPlayer);

		Evt<int>.Register("InvitedFriends", UserInvitedFriends);
		Evt<int>.Register("InvitationAccepted", FriendAcceptedInvitation);
		Evt.Register("WeaponUnlockedByInvites", UserReceivedWeaponByInvites);
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			DDebug.Log("[GA] Pause ON", LogTags.defaultTag);
		}
		else
		{
			DDebug.Log("[GA] Pause OFF", LogTags.defaultTag);
			// Seconds since startup in real time, unaffected by Time.timeScale, recorded only on
			// resume.
			lastResumeTime = Time.realtimeSinceStartup;
		}
	}

	void UserUpgradedItem(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel)
	{
	}

	void UserBoughtItem(GearItem item, string transationSource)
	{
        WeaponItem weaponItem = item as WeaponItem;

        if (weaponItem != null)
        {
        }
	}

	float NormalizePrice(PMProductInfo info)
    {
		// normalize the value to USD
		double value1 = (double)info.TradableGoods.Price.Value;
		// Currencies missing from the table fall to the else branch and return the raw price, so 5
		// in an unlisted currency stays 5.
		if(this.firstTierValues.ContainsKey(info.TradableGoods.Price.CurrencyCode))
        {
			DDebug.LogWarning("Currency code " + info.TradableGoods.Price.CurrencyCode + " found in first tier values, returning normalized price " + (value1 / firstTierValues[info.TradableGoods.Price.CurrencyCode]).ToString() + " instead of original price " + info.TradableGoods.Price.StringValue.ToString(), LogTags.defaultTag);
			return (float)(value1 / firstTierValues[info.TradableGoods.Price.CurrencyCode]);
		}
		else
        {
			DDebug.LogWarning("Currency code " + info.TradableGoods.Price.CurrencyCode + " not found in first tier values, returning not normalized price " + info.TradableGoods.Price.StringValue.ToString(), LogTags.defaultTag);
			return (float)value1;
		}
	}
		
    void UserSpentMoney(PMProductInfo info, int quantity)
    {
		if(GameCenterUnity.AreFriendsReady())
        {
			float newValue = NormalizePrice(info);

			DDebug.Log("JB UserSpentMoney info.price: " + newValue, LogTags.defaultTag);
		} else {

			string itemName = info.productID;
	        // Replace removes every occurrence of the prefix, not only a leading one.
	        if (itemName.Contains(EquipmentManager.INAPP_PREFIX))
	        {
	            // data collection requirement
	            itemName = itemName.Replace(EquipmentManager.INAPP_PREFIX, string.Empty);
	        }
	        
			float newValue = NormalizePrice(info);
			DDebug.Log("UserSpentMoney info.price: " + newValue, LogTags.defaultTag);
		}
	}

	void UserBoughtSkin(WeaponSkin item)
	{
	}

	void UserSkipTask(Task task, int cost)
	{
	}

	void RevivedPlayer(int reviveCost)
	{
	}

	void UserInvitedFriends(int friendsCount)
	{
	}

	void FriendAcceptedInvitation(int friendsCount)
	{
	}

	void UserReceivedWeaponByInvites()
	{
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}
}
