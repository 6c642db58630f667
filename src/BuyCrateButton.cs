/*
 * Runs a shop button for one crate type. It shows the crate's price and, on purchase, either
 * charges hard currency after a confirmation popup or opens a purchase popup first when the
 * balance is short. A basic crate is free while the daily reward is due. Price is recomputed on
 * every read from the crate type and the daily check, so the label, confirmation, charge and
 * reward setup each see the current value. BuyCrate opens the rewards popup; in its callback the
 * reward is set up, then the daily time is saved or the price is deducted, and then the popup is
 * shown.
 */
using UnityEngine;

public class BuyCrateButton : MonoBehaviour {

	public BonusCrateType crateType;
	public string itemName;
	public string itemDescription;

	public UILabel priceLabel;
	public UIButtonDelegate buyButton;

	public UILabel timer; 
	public GameObject priceObject;
	public GameObject FreeLabel;
	public GameObject blink;
	public Animator crateAnimator;

	/// <summary>
	/// Hashed once per instance, so the per-frame SetBool in Update skips the string lookup.
	/// </summary>
	int animateAnimHash = Animator.StringToHash("Animate");

	const BonusCrateType freeCrateType = BonusCrateType.basic;

	/// <summary>
	/// Resolves the cost from the crate type. Example: a basic crate returns 0 while the daily
	/// check passes and BasicCratePrice otherwise. An unrecognized type logs an error and returns
	/// the largest of the three prices.
	/// </summary>
	int Price 
	{
		get
		{
			// The free check must come before the plain basic-price check, or a due daily crate
			// would show and charge its normal price.
			if(crateType == BonusCrateType.basic && DailyRewardController.CheckDaily()){

				return 0;
			}
			if(crateType == BonusCrateType.basic){
				
				return UserPreferences.BasicCratePrice;
			}
			
			if(crateType == BonusCrateType.special){
				
				return UserPreferences.SpecialCratePrice;
			}
			
			if(crateType == BonusCrateType.weapon){
				
				return UserPreferences.WeaponCratePrice;
			}
			
			DDebug.LogError("Requested unknown crate type", LogTags.defaultTag);
			return Mathf.Max(new int[] { UserPreferences.BasicCratePrice, UserPreferences.SpecialCratePrice,  UserPreferences.WeaponCratePrice});
		}
	}

	void Awake()
	{
		// Subscribed here and removed in OnDestroy, so the handler is attached exactly once per
		// instance lifetime.
		buyButton.onClickHandler += BuyItem;
	}

	void OnEnable()
	{
		// Non-basic crates get their label only here, because Update refreshes basic crates alone.
		priceLabel.text = Price.ToString();
	}

	void OnDestroy()
	{
		buyButton.onClickHandler -= BuyItem;
	}

	/// <summary>
	/// A click on this object itself only shows the item description; buying goes through
	/// buyButton's handler.
	/// </summary>
	void OnClick()
	{
		ShowItemInfo();
	}



	void Update()
	{


		if(crateType == BonusCrateType.basic) {

			// Without a timer label, Update changes nothing for this button.
			if(timer != null)
			{
				
				timer.text = Localization.Get("FreeIn", true) + " " + DailyRewardController.TimeLabel();
				
				// When the daily crate is due, the price and timer are swapped for the free label,
				// the blink and the crate animation; otherwise the reverse.
				if(DailyRewardController.CheckDaily())
				{
					
					priceObject.SetActive(false);
					FreeLabel.SetActive(true);
					timer.gameObject.SetActive(false);

					blink.SetActive(true);

					crateAnimator.SetBool(animateAnimHash, true);
				}
				else
				{
					priceObject.SetActive(true);
					FreeLabel.SetActive(false);
					timer.gameObject.SetActive(true);
					
					blink.SetActive(false);

					crateAnimator.SetBool(animateAnimHash, false);
				}
				
				// Refreshed every frame so the label drops to 0 as soon as the daily crate becomes
				// due.
				priceLabel.text = Price.ToString();

			}
		}
	}
	
	void ShowItemInfo()
	{

		// The delegate runs once PopupLoader has the popup; itemDescription is used as a
		// localization key.
		PopupLoader.PopupDelegate<ConfirmMonit> spawnPopup = 
			delegate( ConfirmMonit confirmMonit )
			{
				confirmMonit.Show(string.Empty, Localization.Get(itemDescription, true), false);
			};

		PopupLoader.Instance.GetPopup<ConfirmMonit>(spawnPopup);

	}



	void BuyItem()
	{

		// Example: with a balance of 50, a price of 30 opens the confirmation, while a balance of
		// 20 opens the purchase popup. A price of 0 takes the free path with no confirmation.
		if(UserPreferences.HardCurrency >= Price){
			
			//hard buy

			if(Price > 0){


				PopupLoader.PopupDelegate<ConfirmationPopup> getMonitPopup = 
					delegate( ConfirmationPopup popup )
					{
						// Price is read again when the popup is built, not captured when the
						// button was pressed.
						popup.Show(Price, false, Localization.Get(itemName, true), string.Empty, delegate{BuyCrate();}, null);
					};
				
				PopupLoader.Instance.GetPopup<ConfirmationPopup>(getMonitPopup);


			}else {

				//free buy

				BuyCrate();
			}
		}
		else
		{
			
			// When the balance is short, the purchase popup is given a delegate that opens the
			// same confirmation as the hard-currency path.
			PopupLoader.PopupDelegate<PurchasePopup> getPurchasePopup = 
				delegate( PurchasePopup purchasePopup )
				{
					purchasePopup.Show(Price, false, "BUY_CRATE", 
					                   delegate {
						PopupLoader.PopupDelegate<ConfirmationPopup> getMonitPopup = 
							delegate( ConfirmationPopup popup )
						{
							popup.Show(Price, false, Localization.Get(itemName, true), string.Empty, delegate{BuyCrate();}, null);
						};

						PopupLoader.Instance.GetPopup<ConfirmationPopup>(getMonitPopup);
						
					}, null, string.Empty);
				};

			PopupLoader.Instance.GetPopup<PurchasePopup>(getPurchasePopup);
			
		}
	}

	void BuyCrate()
	{

		// Any existing rewards popup is unloaded before a new one is requested.
		PopupLoader.Instance.UnloadPopup<RewardsController>();

		PopupLoader.PopupDelegate<RewardsController> spawnPopup = 
			delegate( RewardsController rewardsController )
			{
				
				// The reward is set up before saving the daily time, so Price still reads 0 for a
				// due daily crate; saving first would make it return the paid price.
				RewardsController.Type rewardsType = SetReward(rewardsController, crateType);

				if(crateType == BonusCrateType.basic && DailyRewardController.CheckDaily()){

					DailyRewardController.SaveDailyTime();

					Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.DailyCrateFreeBonus));

				}else{
					// The full current Price is deducted here; the balance is not checked again at
					// this point.
					UserPreferences.HardCurrency -= Price;
				}

				rewardsController.Show(rewardsType);


			};
		
		PopupLoader.Instance.GetPopup<RewardsController>(spawnPopup);
	}

	/// <summary>
	/// The parameter shares the class name, so global:: is needed to reach the nested Type enum.
	/// Any type other than basic or special gets weapon rewards.
	/// </summary>
	RewardsController.Type SetReward(RewardsController RewardsController, BonusCrateType crateType)
	{
				
		if(crateType == BonusCrateType.basic){
			RewardsController.SetBasicCrateRewards(Price);
			return global::RewardsController.Type.basicBox;
		}
		
		if(crateType == BonusCrateType.special){
			RewardsController.SetSpecialCrateRewards(Price);
			return global::RewardsController.Type.specialBox;
		}
		
		RewardsController.SetWeaponCrateRewards(Price);
		return global::RewardsController.Type.weaponBox;

	}

}
