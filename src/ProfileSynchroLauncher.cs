/*
 * Starts a profile data synchronization whenever an in-app purchase succeeds or the user buys a
 * gear item or a weapon skin, and logs each synchronization result under the user-profile log tag.
 */
using Galnovia.dataSynchro;
using UnityEngine;
using UnityHelpers;

public class ProfileSynchroLauncher : MonoBehaviour
{
    public void Awake()
    {
		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnProductPurchaseSuccess);
		// The gear and skin handlers share the event name "UserBuyItem" but are registered with
		// different argument types.
		Evt<GearItem, string>.Register("UserBuyItem", OnUserBuyGearItem);
		Evt<WeaponSkin, string>.Register("UserBuyItem", OnUserBuySkin);
	}

	private void OnUserBuySkin(WeaponSkin skin, string viewName)
	{
		// Each handler passes the same 10f argument and builds its log message from the bought
		// item's name inside the result callback.
		MonoSingleton<PersistentDataSynchro>.instance.SynchronizeData((result) => { OnSynchroResult("Synchro result on bought GearItem/Boost/Skin (" + skin.displayName + "): " + result); }, 10f);
	}

	private void OnUserBuyGearItem(GearItem gear, string viewName)
	{
		MonoSingleton<PersistentDataSynchro>.instance.SynchronizeData((result) => { OnSynchroResult("Synchro result on bought GearItem/Boost/Skin (" + gear.gearName + "): " + result); }, 10f);
	}

	private void OnProductPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData){
		MonoSingleton<PersistentDataSynchro>.instance.SynchronizeData((result) => { OnSynchroResult("Synchro result on IAP ("+ productInfo.productID + ") purchased: "+ result); }, 10f);
	}

	private void OnSynchroResult(string message)
	{
		DDebug.Log(message, LogTags.userProfile);
	}

}
