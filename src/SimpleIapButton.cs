using System.Linq;

using UnityEngine;

/// <summary>
/// Shows and buys the single product whose productID matches this field; the button stays inert
/// until that product appears in the defined product list.
/// </summary>
public class SimpleIapButton : MonoBehaviour {
	public string productID;

	private PMProductInfo _displayedProduct;

	private void OnEnable() {
		// Registering event listener that will tell as when available products are fetched by PMPurchaseController.
		EvtBase<EvtDelegate<System.Collections.Generic.List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);

		// Calling request method.
		PMPurchaseController.Instance.RequestAvailableProducts();

		// Runs once immediately so an already known product is shown without waiting for the fetch
		// event.
		UpdateButton();
	}

	private void OnDisable() {
		// Dropping the result listeners here means a purchase that finishes while the button is
		// disabled never hides the progress popup from this button.
		UnregisterIapResultEvents();

		// Unregistering event listeners.
		EvtBase<EvtDelegate<System.Collections.Generic.List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
	}

	private void UpdateButton() {
		var pcBtn = GetComponent<PurchaseButton>();

		// FirstOrDefault returns null when no defined product has this ID, which leaves the button
		// without a click handler.
		_displayedProduct = PMPurchaseController.Instance.GetAllDefinedProducts().Where(x => x.productID == productID).FirstOrDefault();

		if (_displayedProduct != null) {
			pcBtn.SetTradableGoods(0, _displayedProduct.TradableGoods);
			// Each UpdateButton call sets the click handler again, replacing the one set before, so
			// a product list received more than once still leaves one handler.
			pcBtn.AddClickHandler(OnButtonClicked);
		}
	}

	private void OnAvailableProductsReceived(System.Collections.Generic.List<PMProductInfo> availableProducts) {
		UpdateButton();
	}

	private void OnButtonClicked(int id) {
		// Unregistering first keeps a repeated click from leaving the result handlers registered
		// twice.
		UnregisterIapResultEvents();
		RegisterIapResultEvents();
		PopupLoader.PopupDelegate<SimpleMonit> showSimpleMonitPopup = (simpleMonit) => {
			simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
		};
		PopupLoader.Instance.GetPopup<SimpleMonit>(showSimpleMonitPopup);

		// Using PMPurchaseController to purchase product.
		PMPurchaseController.Instance.PurchaseProduct(_displayedProduct, AppData.GetGameViewName(), string.Empty);
	}

	#region IapResultEvents

	private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData) {
		// Success events for other products are ignored, so the progress popup stays up until this
		// button's product succeeds.
		if(productInfo.productID == productID) {
			UnregisterIapResultEvents();
			PopupLoader.Instance.HidePopup<SimpleMonit>();
		}
	}

	/// <summary>
	/// Any failure closes the progress popup, whatever product ID the failure names.
	/// </summary>
	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData) {
		UnregisterIapResultEvents();
		PopupLoader.Instance.HidePopup<SimpleMonit>();
		PopupLoader.PopupDelegate<ConfirmMonit> showConfirmMonitPopup = (confirmMonit) => {
			confirmMonit.Show("Problem occured", message, false);
		};
		PopupLoader.Instance.GetPopup<ConfirmMonit>(showConfirmMonitPopup);
	}

	private void RegisterIapResultEvents(){
		// Registering event listeners that will tell us purchase was successfull or failed.
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
	}

	private void UnregisterIapResultEvents(){
		// Unregistering event listeners.
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
	}

	#endregion
}
