using System.Collections.Generic;
using DeltaDNA;

/// <summary>
/// One engagement response in the game's terms. The constructor keeps the response's
/// "parameters" and sets every known field to its "not given" default: -1 for numbers, empty text,
/// null for the switches, NO_POPUP; GameAnalytics then copies the keys the response has
/// (GetEngageParams, ParseParameters). GAME_CONFIG applies only the values that are not -1/null.
/// </summary>
public class DeltaEngageParams
{
	/// <summary>The response's "parameters", read again for the per-mission/per-weapon keys.</summary>
	public Dictionary<string, object> value;
	public Engagement engagement;
	/// <summary>The SDK answered from its cache (no fresh decision); offers are not shown then.</summary>
	public bool areCached;

	public string statusCode = string.Empty;
	public string messageHead = string.Empty;
	public string messageBody = string.Empty;
	public bool isImage;

	public string engageAction = string.Empty;
	public MenuTutorialPopup.MenuTutorialPopupType engageShowPopup = MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP;

	// GAME_CONFIG
	public int oneEnergyRefillTimeInMins = -1;
	public int energyRefillPrice = -1;
	public int playerHealth = -1;
	public int weaponTrialPromoPercentage = -1;
	public int weaponTrialPromoDuration = -1;
	public int headshotBonus = -1;
	public float numEaglesForUpgradeDeliveryMinute = -1f;
	public int videoForEnergyCooldown = -1;
	public int fbShareEagles = -1;
	public int basicCratePrice = -1;
	public int specialCratePrice = -1;
	public int weaponCratePrice = -1;
	public int allDailyTasksCompleted = -1;
	public int weeklyReward = -1;
	public int stashCoinsPercentage = -1;
	public int stashEaglesChance = -1;
	public int stashBoostsChance = -1;
	public int stashCoinsMax = -1;
	public int stashEaglesMax = -1;
	public int stashBoostsMax = -1;
	public bool? showInterstitials;
	public bool? blockByTier;
	public bool? piggyBankVisible;

	// SPECIAL_OFFER, SPECIAL_OFFER_IAP, CURRENCY_PROMO
	public int promoPercentage = -1;
	public string mode = string.Empty;
	public string gearName = string.Empty;
	public string productID = string.Empty;
	public string baseProductID = string.Empty;
	public int duration = -1;

	// CURRENCY_BONUS
	public string currencyName = string.Empty;
	public int currencyAmount = -1;

	// MESSAGE_POPUP
	public string confirmBtnLabel = string.Empty;
	public string cancelBtnLabel = string.Empty;
	public string messagePopupOnConfirmView = string.Empty;
	public float messagePopupOnConfirmHideDelay = -1f;

	public DeltaEngageParams(Dictionary<string, object> parameters, bool isCached, Engagement engagement)
	{
		this.value = parameters ?? new Dictionary<string, object>();
		this.areCached = isCached;
		this.engagement = engagement;
	}

	/// <summary>
	/// A running campaign answers with its parameters; with no campaign for the decision point the
	/// parameters come back empty.
	/// </summary>
	public bool IsCampaignActive
	{
		get { return value != null && value.Count > 0; }
	}
}
