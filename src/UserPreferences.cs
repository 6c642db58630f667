/*
 * Keeps the player's settings, currency balances, consumable counts, lifetime statistics and
 * tunable prices in one static class. Most properties read and write a named key in one of three
 * stores: Galnovia.PersistentData (encrypted or not), ObscuredPrefs, or Unity's PlayerPrefs. The
 * currency setters compare the new value with the current balance and turn the difference into
 * spend or earn events, lifetime totals and piggy-bank counters, so balances should change by
 * assigning through these properties rather than by writing the keys. The purchase methods check a
 * balance, subtract through those setters and report success as a bool. A few values are cached in
 * static fields where -1 means not yet loaded, and a few others live only in memory for the
 * current run.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UserPreferences
{
	public static bool backToMenu;

	/// <summary>
	/// Returned by HardCurrencyNoPiggyBank when reading the stored balance throws.
	/// </summary>
	public const float defaultHardCurrency = 0f;

	/// <summary>
	/// Returned by SoftCurrencyNoPiggyBank when reading the stored balance throws.
	/// </summary>
	public const float defaultSoftCurrency = 0f;

	/// <summary>
	/// Default that PlayerHP returns while no value is stored.
	/// </summary>
	public const float defaultPlayerHP = 10f;

	/// <summary>
	/// Default that VideoForEnergyCooldown loads while no value is stored.
	/// </summary>
	public const int defaultVideoForEnergyCooldown = 90;

	/// <summary>
	/// Same number as the literal default in WeaponTrialPromoPercentage's getter; changing this
	/// constant does not change that default.
	/// </summary>
	public const int defaultWeaponTrialPromoPercentage = 70;

	/// <summary>
	/// Same number as the literal default in WeaponTrialPromoDuration's getter, which does not read
	/// this constant.
	/// </summary>
	public const int defaultWeaponTrialPromoDuration = 7200;

	public const int defaultFacebookShareEagleReward = 5;

	/// <summary>
	/// The crate price getters use literal defaults with the same values as these three constants.
	/// </summary>
	public const int defaultBasicCratePrice = 10;

	public const int defaultSpecialCratePrice = 50;

	public const int defaultWeaponCratePrice = 100;

	/// <summary>
	/// Upper limit for both balances. The NoPiggyBank getters apply the same 1E+09 as a literal
	/// through Mathf.Min, so a stored 2E+09 reads back as 1E+09.
	/// </summary>
	public const float maxCurrencyAmount = 1E+09f;

	/// <summary>
	/// Preset swipe sensitivities. SwipeSensitivity falls back to 0.15, the low value, when nothing
	/// is stored.
	/// </summary>
	public const float swipeSensitivityLowValue = 0.15f;

	public const float swipeSensitivityNormalValue = 0.2f;

	public const float swipeSensitivityHighValue = 0.3f;

	/// <summary>
	/// The currency and XP properties spell these key texts as literals, so a constant and its
	/// literal must be kept equal.
	/// </summary>
	private const string newSoftKey = "softCurrencyKey";

	private const string newHardKey = "hardCurrencyKey";

	private const string xpCountKey = "xpCountKey";

	private const string worldNameKey = "worldNameKey";

	/// <summary>
	/// Memory-only values for the current run, exposed through SelectedCheckpointName and
	/// ChallengeMissionLevelName and never written to a store.
	/// </summary>
	private static string selectedCheckpointName = null;

	private static string challengeMissionLevelName = string.Empty;

	/// <summary>
	/// Pattern that ShootingRangeTriesLeftDaily uses to format server time for comparison with the
	/// stored last day. The getter repeats the same pattern as a literal.
	/// </summary>
	public const string shotingRangeLastTimePlayerTimeFormat = "yyy-MM-dd";

	/// <summary>
	/// Memory-only asset bundle choice, exposed through UseAssetBundle and AssetBundleName.
	/// </summary>
	private static bool useAssetBundle = false;

	private static string assetBundleName = string.Empty;

	public static bool firstRunAfterAppUpdate = false;

	/// <summary>
	/// PlayerPrefs-style keys for the ObscuredPrefs properties below. As with the currency keys,
	/// the getters and setters use the literal texts.
	/// </summary>
	private const string PLAYER_HP_KEY = "UserPreferences.PlayerHP";

	private const string FACEBOOK_SHARE_EAGLES_AMOUNT_KEY = "UserPreferences.FacebookShareEaglesAmount";

	public const string ADRENALINE_KEY = "adrenaline";

	public const string GRENADE_KEY = "grenade";

	public const string MEDKIT_KEY = "medkit";

	private const string BASIC_CRATE_PRICE_KEY = "UserPreferences.BasicCratePrice";

	private const string SPECIAL_CRATE_PRICE_KEY = "UserPreferences.SpecialCratePrice";

	private const string WEAPON_CRATE_PRICE_KEY = "UserPreferences.WeaponCratePrice";

	private const string BLOCK_SPECOPS_BY_TIER_KEY = "UserPreferences.BlockSpecOpsByTier";

	private const string VIDEO_FOR_ENERGY_COOLDOWN_KEY = "UserPreferences.VideoForEnergyCooldown";

	/// <summary>
	/// -1 means not yet loaded. VideoForEnergyCooldown fills it on the first read.
	/// </summary>
	private static int _cachedVideoForEnergyCooldown = -1;

	private const string WEAPON_TRIAL_PROMO_PERCENTAGE_KEY = "UserPreferences.weaponTrialPromoPercentage";

	private const string WEAPON_TRIAL_PROMO_DURATION_KEY = "UserPreferences.weaponTrialPromoDuration";

	/// <summary>
	/// -1 means not yet loaded. WeaponTrialTimeToNextMission fills it on the first read, and its
	/// setter keeps it current.
	/// </summary>
	private static int _cachedWeaponTrialTimeToNextMission = -1;

	private const string SHOW_INTERSTITIALS_KEY = "UserPreferences.showInterstitials";

	/// <summary>
	/// -1 means not yet loaded. Otherwise it holds the 0 or 1 read from PlayerPrefs.
	/// </summary>
	private static int _cachedShowInterstitials = -1;

	/// <summary>
	/// -1 means not yet loaded. Once the first star bonus has been handled, TimeToNextStarBonus
	/// fills it, and its setter keeps it current.
	/// </summary>
	private static int _cachedTimeToNextStarBonus = -1;

	private static bool skipMovie = false;

	private const string WEAPON_UPGRADE_PRICE_COEFF_KEY = "UserPreferences.weaponUpgradePriceCoeff";

	/// <summary>
	/// Per-level cache of upgrade price coefficients, indexed by level minus one. An entry of -1
	/// has not been loaded from ObscuredPrefs yet.
	/// </summary>
	private static List<float> cachedUpgradeCoeff = new List<float>();

	/// <summary>
	/// Keys for the piggy-bank tuning properties near the end of the class, which spell the same
	/// texts as literals.
	/// </summary>
	private const string COINS_PERCENTAGE = "UserPreferences.PiggyBankCoinsPercentage";

	private const string EAGLE_ADD_CHANCE = "UserPreferences.EaglesPiggyBankAddChance";

	private const string BOOSTS_ADD_CHANCE = "UserPreferences.BoostsPiggyBankAddChance";

	private const string PIGGY_BANK_VISIBLE = "UserPreferences.PiggyBankVisible";

	private const string MAX_EAGLES = "UserPreferences.MaxEaglesPiggyBank";

	private const string MAX_COINS = "UserPreferences.MaxCoinsPiggyBank";

	private const string MAX_BOOSTS = "UserPreferences.MaxBoostsPiggyBank";

	private const string NUMBER_OF_TOOLTIPS = "UserPreferences.NumberOfTooltips";

	/// <summary>
	/// Stored unencrypted as 0 or 1 under its own key, and any non-zero value reads as true. Only
	/// TimeToNextStarBonus reads or sets it.
	/// </summary>
	private static bool firstStarBonus
	{
		get
		{
			if (Galnovia.PersistentData.GetInt("UserPreferences.firstStarBonus", 0, Galnovia.PersistentData.StartTrackMode.notEncrypted) == 0)
			{
				return false;
			}
			return true;
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.firstStarBonus", (!value) ? 0 : 1, false);
		}
	}

	/// <summary>
	/// Saved at once after each write. Of the other ObscuredPrefs setters here, only
	/// currentControlsType and SwipeSensitivity also call Save.
	/// </summary>
	public static int QualitySetting
	{
		get
		{
			return ObscuredPrefs.GetInt("qualitySetting", 0);
		}
		set
		{
			ObscuredPrefs.SetInt("qualitySetting", value);
			ObscuredPrefs.Save();
		}
	}

	public static ControlsType currentControlsType
	{
		get
		{
			// Stored as the enum's int value, with 1 as the default.
			return (ControlsType)ObscuredPrefs.GetInt("controlsType", 1);
		}
		set
		{
			ObscuredPrefs.SetInt("controlsType", (int)value);
			ObscuredPrefs.Save();
			// Dispatched after saving with no payload, so listeners that read this property get
			// the new type.
			Evt.Dispatch("controlsTypeChanged");
		}
	}

	public static float SwipeSensitivity
	{
		get
		{
			return ObscuredPrefs.GetFloat("swipeSensitivity", 0.15f);
		}
		set
		{
			ObscuredPrefs.SetFloat("swipeSensitivity", value);
			ObscuredPrefs.Save();
			// Listeners receive the new sensitivity as the payload.
			Evt<float>.Dispatch("swipeSensitivityChanged", value);
		}
	}

	/// <summary>
	/// Reads the same stored balance as HardCurrencyNoPiggyBank. Only the setter differs: it also
	/// adds earned amounts to PiggyBank.HardCurrencyGathered.
	/// </summary>
	public static float HardCurrency
	{
		get
		{
			return HardCurrencyNoPiggyBank;
		}
		set
		{
			// Old minus new, floored. Going from 100 to 90 gives 10, a spend of 10. Going from 100
			// to 125 gives -25, which earns 25. Going from 10 to 10.5 floors -0.5 to -1 and earns
			// 1, while going from 10.5 to 10 floors 0.5 to 0 and fires no event.
			int difference = Mathf.FloorToInt(HardCurrency - value);
			if (difference > 0)
			{
				// Events fire before the new balance is saved, so a listener reading HardCurrency
				// at this point still gets the old amount.
				Evt<int>.Dispatch("SpendHardCurrency", difference);
			}
			else if (difference < 0)
			{
				Evt<int>.Dispatch("EarnHardCurrency", -difference);
				// Only earnings raise the lifetime total, and always by whole units taken from the
				// floored difference.
				LifetimeHardCurrency += -difference;
				PiggyBank.HardCurrencyGathered += Mathf.Abs(difference);
			}
			// The third argument follows the read mode: true here pairs with the encrypted getter,
			// and false pairs with notEncrypted elsewhere in the class.
			Galnovia.PersistentData.SetFloat("hardCurrencyKey", value, true);
			Galnovia.PersistentData.Save();
		}
	}

	public static float SoftCurrency
	{
		get
		{
			return SoftCurrencyNoPiggyBank;
		}
		set
		{
			// The difference is taken before the write because SoftCurrency reads the stored key.
			// Unlike the hard balance, the save comes before the events, so listeners see the new
			// amount.
			int difference = Mathf.FloorToInt(SoftCurrency - value);
			Galnovia.PersistentData.SetFloat("softCurrencyKey", value, true);
			Galnovia.PersistentData.Save();
			if (difference > 0)
			{
				Evt<int>.Dispatch("SpendSoftCurrency", difference);
			}
			else if (difference < 0)
			{
				Evt<int>.Dispatch("EarnSoftCurrency", -difference);
				LifetimeSoftCurrency += -difference;
				// Abs of a negative difference equals the earned amount, the same figure added to
				// LifetimeSoftCurrency.
				PiggyBank.SoftCurrencyGathered += Mathf.Abs(difference);
			}
		}
	}

	public static float HardCurrencyNoPiggyBank
	{
		get
		{
			try
			{
				// Capped at 1E+09. If the store throws, the catch below returns 0.
				return Mathf.Min(Galnovia.PersistentData.GetFloat("hardCurrencyKey", 0f, Galnovia.PersistentData.StartTrackMode.encrypted), 1E+09f);
			}
			catch (Exception)
			{
				return defaultHardCurrency;
			}
		}
		set
		{
			// Same conversion and events as HardCurrency's setter, but PiggyBank is left alone, so
			// amounts changed through here do not count toward it.
			int difference = Mathf.FloorToInt(HardCurrency - value);
			if (difference > 0)
			{
				Evt<int>.Dispatch("SpendHardCurrency", difference);
			}
			else if (difference < 0)
			{
				Evt<int>.Dispatch("EarnHardCurrency", -difference);
				LifetimeHardCurrency += -difference;
			}
			Galnovia.PersistentData.SetFloat("hardCurrencyKey", value, true);
			Galnovia.PersistentData.Save();
		}
	}

	public static float SoftCurrencyNoPiggyBank
	{
		get
		{
			try
			{
				return Mathf.Min(Galnovia.PersistentData.GetFloat("softCurrencyKey", 0f, Galnovia.PersistentData.StartTrackMode.encrypted), 1E+09f);
			}
			catch (Exception)
			{
				return defaultSoftCurrency;
			}
		}
		set
		{
			// Same as SoftCurrency's setter, minus the PiggyBank update.
			int difference = Mathf.FloorToInt(SoftCurrency - value);
			Galnovia.PersistentData.SetFloat("softCurrencyKey", value, true);
			Galnovia.PersistentData.Save();
			if (difference > 0)
			{
				Evt<int>.Dispatch("SpendSoftCurrency", difference);
			}
			else if (difference < 0)
			{
				Evt<int>.Dispatch("EarnSoftCurrency", -difference);
				LifetimeSoftCurrency += -difference;
			}
		}
	}

	public static int XpCount
	{
		get
		{
			return Galnovia.PersistentData.GetInt("xpCountKey", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			// The gain is measured against the stored value. Going from 100 to 120 dispatches
			// PlayerGainedXP with 20. An equal or lower value is saved with no event and no
			// analytics update.
			int difference = value - Galnovia.PersistentData.GetInt("xpCountKey", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
			Galnovia.PersistentData.SetInt("xpCountKey", value, true);
			Galnovia.PersistentData.Save();
			if (difference > 0)
			{
				Evt<int>.Dispatch("PlayerGainedXP", difference);
				// The user property receives the new total rather than the gain, and it is skipped
				// while Firebase is not initialized.
				if (FirebaseManager.Instance.IsInitialized)
				{
					Firebase.Analytics.FirebaseAnalytics.SetUserProperty("userXP", value.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Like the other ObscuredPrefs setters without a Save call, this only sets the value.
	/// </summary>
	public static float PlayerHP
	{
		get
		{
			return ObscuredPrefs.GetFloat("UserPreferences.PlayerHP", defaultPlayerHP);
		}
		set
		{
			ObscuredPrefs.SetFloat("UserPreferences.PlayerHP", value);
		}
	}

	public static int FacebookShareEaglesAmount
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.FacebookShareEaglesAmount", defaultFacebookShareEagleReward);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.FacebookShareEaglesAmount", value);
		}
	}

	public static int DayCompletedReward
	{
		get
		{
			// Falls back to 3000 while nothing is stored. WeeklyReward falls back to 10000.
			return ObscuredPrefs.GetInt("UserPreferences.DayCompletedReward", 3000);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.DayCompletedReward", value);
		}
	}

	public static int WeeklyReward
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.WeeklyReward", 10000);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.WeeklyReward", value);
		}
	}

	public static int Adrenalines
	{
		get
		{
			return Galnovia.PersistentData.GetInt("adrenaline", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			// Only increases feed PiggyBank.AdrenalinesGathered. Going from 3 to 5 adds 2, while
			// going from 5 to 3 adds nothing, and the new count is stored either way.
			int difference = value - Adrenalines;
			if (difference > 0)
			{
				PiggyBank.AdrenalinesGathered += difference;
			}
			Galnovia.PersistentData.SetInt("adrenaline", value, true);
		}
	}

	public static int Grenades
	{
		get
		{
			return Galnovia.PersistentData.GetInt("grenade", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			// Same rule as Adrenalines, counted in PiggyBank.GrenadesGathered.
			int difference = value - Grenades;
			if (difference > 0)
			{
				PiggyBank.GrenadesGathered += difference;
			}
			Galnovia.PersistentData.SetInt("grenade", value, true);
		}
	}

	public static int Medkits
	{
		get
		{
			return Galnovia.PersistentData.GetInt("medkit", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			// Same rule as Adrenalines, counted in PiggyBank.MedkitsGathered.
			int difference = value - Medkits;
			if (difference > 0)
			{
				PiggyBank.MedkitsGathered += difference;
			}
			Galnovia.PersistentData.SetInt("medkit", value, true);
		}
	}

	public static int BasicCratePrice
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.BasicCratePrice", 10);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.BasicCratePrice", value);
		}
	}

	public static int SpecialCratePrice
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.SpecialCratePrice", 50);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.SpecialCratePrice", value);
		}
	}

	public static int WeaponCratePrice
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.WeaponCratePrice", 100);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.WeaponCratePrice", value);
		}
	}

	public static bool BlockSpecOpsAndBossByTier
	{
		get
		{
			// Off unless something has stored true.
			return ObscuredPrefs.GetBool("UserPreferences.BlockSpecOpsByTier", false);
		}
		set
		{
			ObscuredPrefs.SetBool("UserPreferences.BlockSpecOpsByTier", value);
		}
	}

	public static int VideoForEnergyCooldown
	{
		get
		{
			// A stored negative value would leave the cache looking unloaded, so the store would
			// be read again on every call.
			if (_cachedVideoForEnergyCooldown < 0)
			{
				_cachedVideoForEnergyCooldown = ObscuredPrefs.GetInt("UserPreferences.VideoForEnergyCooldown", defaultVideoForEnergyCooldown);
			}
			return _cachedVideoForEnergyCooldown;
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.VideoForEnergyCooldown", value);
		}
	}

	public static int WeaponTrialPromoPercentage
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.weaponTrialPromoPercentage", 70);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.weaponTrialPromoPercentage", value);
		}
	}

	public static int WeaponTrialPromoDuration
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.weaponTrialPromoDuration", 7200);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.weaponTrialPromoDuration", value);
		}
	}

	public static int WeaponTrialTimeToNextMission
	{
		get
		{
			if (_cachedWeaponTrialTimeToNextMission < 0)
			{
				// Loaded once, with 43200 as the default. The setter writes both the store and the
				// cache, so later reads skip the store.
				_cachedWeaponTrialTimeToNextMission = Galnovia.PersistentData.GetInt("UserPreferences.WeaponTrialTimeToNextMission", 43200, Galnovia.PersistentData.StartTrackMode.encrypted);
			}
			return _cachedWeaponTrialTimeToNextMission;
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.WeaponTrialTimeToNextMission", value, true);
			_cachedWeaponTrialTimeToNextMission = value;
		}
	}

	public static bool ShowInterstitials
	{
		get
		{
			// Kept in plain PlayerPrefs, not in ObscuredPrefs or PersistentData. 0 means off, and
			// any other value means on.
			if (_cachedShowInterstitials < 0)
			{
				_cachedShowInterstitials = PlayerPrefs.GetInt("UserPreferences.showInterstitials", 0);
			}
			if (_cachedShowInterstitials == 0)
			{
				return false;
			}
			return true;
		}
		set
		{
			PlayerPrefs.SetInt("UserPreferences.showInterstitials", (!value) ? 0 : 1);
		}
	}

	public static int TimeToNextStarBonus
	{
		get
		{
			// The stored timer is loaded once and then cached; unset, it is 86400 seconds, one day.
			int defaultTime = 86400;
			// On the very first read the bonus is marked as used, and the stored timer is read
			// with a default of zero so the first star bonus is ready at once. That read is not
			// cached, so the later ones load it with the one-day default.
			if (!firstStarBonus)
			{
				defaultTime = 0;
				firstStarBonus = true;
				return Galnovia.PersistentData.GetInt("UserPreferences.TimeToNextStarBonus", defaultTime, Galnovia.PersistentData.StartTrackMode.encrypted);
			}
			if (_cachedTimeToNextStarBonus < 0)
			{
				_cachedTimeToNextStarBonus = Galnovia.PersistentData.GetInt("UserPreferences.TimeToNextStarBonus", defaultTime, Galnovia.PersistentData.StartTrackMode.encrypted);
			}
			return _cachedTimeToNextStarBonus;
		}
		set
		{
			// Refreshes the cache so the next read returns this value without going to storage.
			Galnovia.PersistentData.SetInt("UserPreferences.TimeToNextStarBonus", value, true);
			_cachedTimeToNextStarBonus = value;
		}
	}

	/// <summary>
	/// Shares its stored key with WeaponTrialTimeToNextMission but reads it uncached with a default
	/// of 0. Before any write, it reports 0 where that property reports 43200.
	/// </summary>
	public static int WeaponTrialTimeToFirstMission
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.WeaponTrialTimeToNextMission", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.WeaponTrialTimeToNextMission", value, true);
		}
	}

	public static int UserRank
	{
		get
		{
			// Derived, not stored: the rank table in PersistentAssets maps the current XpCount, so
			// the rank changes only when XP does.
			RanksDefinition ranks = UnityHelpers.MonoSingleton<PersistentAssets>.instance.ranks;
			return ranks.GetRank(XpCount);
		}
	}

	public static string SelectedCheckpointName
	{
		get
		{
			return selectedCheckpointName;
		}
		set
		{
			selectedCheckpointName = value;
		}
	}

	public static bool SkipMovie
	{
		get
		{
			return skipMovie;
		}
		set
		{
			skipMovie = value;
		}
	}

	public static string ChallengeMissionLevelName
	{
		get
		{
			return challengeMissionLevelName;
		}
		set
		{
			challengeMissionLevelName = value;
		}
	}

	public static float GetWeaponUpgradePriceCoefficient(int upgradeLevel)
	{
		// Pads the cache with -1 markers up to the requested level. With two cached entries and
		// level 5, three markers are added, making five entries.
		if (cachedUpgradeCoeff.Count < upgradeLevel)
		{
			while (cachedUpgradeCoeff.Count != upgradeLevel)
			{
				cachedUpgradeCoeff.Add(-1f);
			}
		}
		// upgradeLevel must be at least 1. Level 0 indexes -1 and throws.
		if (cachedUpgradeCoeff[upgradeLevel - 1] < 0f)
		{
			// The key is the prefix plus the level number, for example the prefix followed by 3
			// for level 3. The default is 1, meaning the price is unchanged.
			cachedUpgradeCoeff[upgradeLevel - 1] = ObscuredPrefs.GetFloat("UserPreferences.weaponUpgradePriceCoeff" + upgradeLevel, 1f);
		}
		return cachedUpgradeCoeff[upgradeLevel - 1];
	}

	public static void SetWeaponUpgradePriceCoefficient(int upgradeLevel, float coefficient)
	{
		// Negative values are raised to 0 because a negative cache entry means not loaded and
		// would be reloaded from storage on each read.
		if (coefficient < 0f)
		{
			coefficient = 0f;
		}
		if (cachedUpgradeCoeff.Count < upgradeLevel)
		{
			while (cachedUpgradeCoeff.Count != upgradeLevel)
			{
				cachedUpgradeCoeff.Add(-1f);
			}
		}
		cachedUpgradeCoeff[upgradeLevel - 1] = coefficient;
		ObscuredPrefs.SetFloat("UserPreferences.weaponUpgradePriceCoeff" + upgradeLevel, coefficient);
	}

	public static void ClearUpgradePriceCoefficient(int upgradeLevel)
	{
		// Removes only the stored key; cachedUpgradeCoeff is not touched.
		ObscuredPrefs.DeleteKey("UserPreferences.weaponUpgradePriceCoeff" + upgradeLevel);
	}

	public static bool HasMoneyForItem(GearItem item)
	{
		// The item's currency flag picks which balance to check. A balance equal to the price is
		// enough.
		if (item.CurrencyTypeIsSoft)
		{
			if (SoftCurrency < (float)item.Price)
			{
				return false;
			}
		}
		else if (HardCurrency < (float)item.Price)
		{
			return false;
		}
		return true;
	}

	public static bool PurchaseItem(GearItem item)
	{
		// Checks, then subtracts through the currency setter, which saves and fires the spend
		// event. itemHasBeenPurchased is dispatched only after a successful charge, and on failure
		// nothing changes.
		if (item.CurrencyTypeIsSoft)
		{
			if (SoftCurrency >= (float)item.Price)
			{
				SoftCurrency -= item.Price;
			}
			else
			{
				return false;
			}
		}
		else if (HardCurrency >= (float)item.Price)
		{
			HardCurrency -= item.Price;
		}
		else
		{
			return false;
		}
		Evt<GearItem>.Dispatch("itemHasBeenPurchased", item);
		return true;
	}

	public static bool PurchaseItem(WeaponSkin item)
	{
		// Same flow as the GearItem overload, with a WeaponSkin payload under the same event name.
		if (item.CurrencyTypeIsSoft)
		{
			if (SoftCurrency >= (float)item.Price)
			{
				SoftCurrency -= item.Price;
			}
			else
			{
				return false;
			}
		}
		else if (HardCurrency >= (float)item.Price)
		{
			HardCurrency -= item.Price;
		}
		else
		{
			return false;
		}
		Evt<WeaponSkin>.Dispatch("itemHasBeenPurchased", item);
		return true;
	}

	public static bool HasMoneyForUpgrade(GearItemUpgrade upgrade)
	{
		// Same balance check as HasMoneyForItem, keyed on the upgrade's currencyTypeIsSoft field.
		if (upgrade.currencyTypeIsSoft)
		{
			if (SoftCurrency < (float)upgrade.Price)
			{
				return false;
			}
		}
		else if (HardCurrency < (float)upgrade.Price)
		{
			return false;
		}
		return true;
	}

	public static bool PurchaseUpgrade(GearItemUpgrade upgrade)
	{
		// Charges like PurchaseItem but dispatches no purchase event of its own.
		if (upgrade.currencyTypeIsSoft)
		{
			if (SoftCurrency >= (float)upgrade.Price)
			{
				SoftCurrency -= upgrade.Price;
			}
			else
			{
				return false;
			}
		}
		else if (HardCurrency >= (float)upgrade.Price)
		{
			HardCurrency -= upgrade.Price;
		}
		else
		{
			return false;
		}
		return true;
	}

	public static bool PurchaseUpgradeDelivery(int price)
	{
		// Soft currency only. A failed check leaves the balance unchanged.
		if (SoftCurrency >= (float)price)
		{
			SoftCurrency -= price;
			return true;
		}
		return false;
	}

	public static bool PurchaseInstantUpgradeDelivery(int price)
	{
		// Hard currency only. The analytics event carries false and the price, and only after a
		// successful charge.
		if (HardCurrency >= (float)price)
		{
			HardCurrency -= price;
			Evt<bool, int>.Dispatch("GameAnalytics.InstantUpgradeDelivery", false, price);
			return true;
		}
		return false;
	}

	public static string AssetBundleName
	{
		get
		{
			return assetBundleName;
		}
		set
		{
			assetBundleName = value;
		}
	}

	public static bool UseAssetBundle
	{
		get
		{
			return useAssetBundle;
		}
		set
		{
			useAssetBundle = value;
		}
	}

	public static int LifetimeKills
	{
		get
		{
			// Lifetime counters are encrypted ints with a default of 0. Their setters store the
			// given value as is, so callers add to the current value themselves. The currency
			// setters also raise LifetimeSoftCurrency and LifetimeHardCurrency.
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeKills", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeKills", value, true);
		}
	}

	public static int LifetimeHeadshots
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeHeadshots", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeHeadshots", value, true);
		}
	}

	public static int LifetimeHostagesRescued
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeHostagesRescued", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeHostagesRescued", value, true);
		}
	}

	public static int LifetimeHits
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeHits", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeHits", value, true);
		}
	}

	public static int LifetimeMisses
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeMisses", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeMisses", value, true);
		}
	}

	public static int LifetimeStarsGathered
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeStarsGathered", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeStarsGathered", value, true);
		}
	}

	public static int LifetimeSoftCurrency
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeSoftCurrency", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeSoftCurrency", value, true);
		}
	}

	public static int LifetimeHardCurrency
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeHardCurrency", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeHardCurrency", value, true);
		}
	}

	public static int LifetimeEnergyUsed
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifetimeEnergyUsed", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifetimeEnergyUsed", value, true);
		}
	}

	public static int LifeTimeAdrenaline
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeAdrenaline", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeAdrenaline", value, true);
		}
	}

	public static int LifeTimeGrenade
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeGrenade", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeGrenade", value, true);
		}
	}

	public static int LifeTimeMedkits
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeMedkits", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeMedkits", value, true);
		}
	}

	public static int LifeTimeSurvivals
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeSurvivals", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeSurvivals", value, true);
		}
	}

	public static int LifeTimeWeaponTrials
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeWeaponTrials", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeWeaponTrials", value, true);
		}
	}

	public static int LifeTimeBoxesOpened
	{
		get
		{
			return Galnovia.PersistentData.GetInt("UserPreferences.LifeTimeBoxesOpened", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.LifeTimeBoxesOpened", value, true);
		}
	}

	public static bool FirstUpgradeDone
	{
		get
		{
			// Stored unencrypted, defaulting to false.
			return Galnovia.PersistentData.GetBool("UserPreferences.FirstUpgradeDone", false, Galnovia.PersistentData.StartTrackMode.notEncrypted);
		}
		set
		{
			Galnovia.PersistentData.SetBool("UserPreferences.FirstUpgradeDone", value, false);
		}
	}

	public static int ShootingRangeMaxTries
	{
		get
		{
			// Defaults to 5. It is also the default and the refill amount for the daily and weekly
			// tries.
			return Galnovia.PersistentData.GetInt("UserPreferences.ShootingRangeMaxTries", 5, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.ShootingRangeMaxTries", value, true);
		}
	}

	public static int ShootingRangeTriesLeftDaily
	{
		get
		{
			// Resets only when the daily challenge data is synced and the stored last day differs
			// from today's server date. The getter does not write ShootingRangeLastDayPlayed, so
			// the refill happens on each read until another caller stores today's date.
			if (DailyChallengeController.isSync && ShootingRangeLastDayPlayed != FirebaseManager.Instance.Db.GetServerTime().ToString("yyy-MM-dd"))
			{
				ShootingRangeTriesLeftDaily = ShootingRangeMaxTries;
			}
			// While nothing is stored, this returns the current maximum.
			return Galnovia.PersistentData.GetInt("UserPreferences.ShootingRangeTriesLeftDaily", ShootingRangeMaxTries, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.ShootingRangeTriesLeftDaily", value, true);
		}
	}

	public static int ShootingRangeTriesLeftWeekly
	{
		get
		{
			// Same refill rule as the daily count, comparing the stored week with the server week.
			if (DailyChallengeController.isSync && ShootingRangeLastWeekPlayed != FirebaseManager.Instance.Db.GetServerWeek())
			{
				ShootingRangeTriesLeftWeekly = ShootingRangeMaxTries;
			}
			return Galnovia.PersistentData.GetInt("UserPreferences.ShootingRangeTriesLeftWeekly", ShootingRangeMaxTries, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.ShootingRangeTriesLeftWeekly", value, true);
		}
	}

	public static string ShootingRangeLastDayPlayed
	{
		get
		{
			// Empty until written. A formatted date is never empty, so the first synced daily read
			// refills the tries.
			return Galnovia.PersistentData.GetString("UserPreferences.ShootingRangeLastDayPlayed", string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetString("UserPreferences.ShootingRangeLastDayPlayed", value, true);
		}
	}

	public static string ShootingRangeLastWeekPlayed
	{
		get
		{
			return Galnovia.PersistentData.GetString("UserPreferences.ShootingRangeLastWeekPlayed", string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetString("UserPreferences.ShootingRangeLastWeekPlayed", value, true);
		}
	}

	public static int ShootingRangeMoreTriesPrice
	{
		get
		{
			// Defaults to 5 while nothing is stored.
			return Galnovia.PersistentData.GetInt("UserPreferences.ShootingRangeMoreTriesPrice", 5, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.ShootingRangeMoreTriesPrice", value, true);
		}
	}

	public static float CoinsPercentage
	{
		get
		{
			// The piggy-bank tuning values default to 1 for the coin percentage and both add
			// chances, to visible for PiggyBankVisible, and to caps of 100 eagles, 100000 coins
			// and 10 boosts.
			return ObscuredPrefs.GetFloat("UserPreferences.PiggyBankCoinsPercentage", 1f);
		}
		set
		{
			ObscuredPrefs.SetFloat("UserPreferences.PiggyBankCoinsPercentage", value);
		}
	}

	public static float EaglesAddChance
	{
		get
		{
			return ObscuredPrefs.GetFloat("UserPreferences.EaglesPiggyBankAddChance", 1f);
		}
		set
		{
			ObscuredPrefs.SetFloat("UserPreferences.EaglesPiggyBankAddChance", value);
		}
	}

	public static float BoostsAddChance
	{
		get
		{
			return ObscuredPrefs.GetFloat("UserPreferences.BoostsPiggyBankAddChance", 1f);
		}
		set
		{
			ObscuredPrefs.SetFloat("UserPreferences.BoostsPiggyBankAddChance", value);
		}
	}

	public static bool PiggyBankVisible
	{
		get
		{
			return ObscuredPrefs.GetBool("UserPreferences.PiggyBankVisible", true);
		}
		set
		{
			ObscuredPrefs.SetBool("UserPreferences.PiggyBankVisible", value);
		}
	}

	public static int MaxEaglesPiggyBank
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.MaxEaglesPiggyBank", 100);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.MaxEaglesPiggyBank", value);
		}
	}

	public static int MaxCoinsPiggyBank
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.MaxCoinsPiggyBank", 100000);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.MaxCoinsPiggyBank", value);
		}
	}

	public static int MaxBoostsPiggyBank
	{
		get
		{
			return ObscuredPrefs.GetInt("UserPreferences.MaxBoostsPiggyBank", 10);
		}
		set
		{
			ObscuredPrefs.SetInt("UserPreferences.MaxBoostsPiggyBank", value);
		}
	}

	public static int NumberOfTooltips
	{
		get
		{
			// Stored unencrypted, defaulting to 10.
			return Galnovia.PersistentData.GetInt("UserPreferences.NumberOfTooltips", 10, Galnovia.PersistentData.StartTrackMode.notEncrypted);
		}
		set
		{
			Galnovia.PersistentData.SetInt("UserPreferences.NumberOfTooltips", value, false);
		}
	}
}
