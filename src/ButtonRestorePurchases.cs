/*
 * Restores earlier purchases when clicked. It shows an in-progress popup, subscribes to the
 * controller's restore success and failure events, and then asks the purchase controller to
 * restore. Whichever event arrives next shows a result popup, hides the in-progress popup and
 * drops both subscriptions, so a later result reaches this button only after another click.
 * OnDestroy also unsubscribes, so a destroyed button gets no callbacks.
 */
using UnityEngine;

public class ButtonRestorePurchases : MonoBehaviour
{
	private void OnDestroy()
	{
		this.UnregisterEvents();
	}

	private void OnClick()
	{
		this.ShowOperationInProgressNotification();
		// Subscribing before the restore call means the handlers are already in place if the
		// controller raises its result during that call.
		this.RegisterEvents();
		PMPurchaseController.Instance.RestorePurchases();
	}

	private void RegisterEvents()
	{
		EvtBase<EvtDelegate>.Register("PMPurchaseController.RESTORE_SUCCESS", new EvtDelegate(this.DisplayRestoreFinished));
		EvtBase<EvtDelegate<string>>.Register("PMPurchaseController.RESTORE_FAILED", new EvtDelegate<string>(this.DisplayRestoreFailed));
	}

	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate>.Unregister("PMPurchaseController.RESTORE_SUCCESS", new EvtDelegate(this.DisplayRestoreFinished));
		EvtBase<EvtDelegate<string>>.Unregister("PMPurchaseController.RESTORE_FAILED", new EvtDelegate<string>(this.DisplayRestoreFailed));
	}

	private void ShowOperationInProgressNotification()
	{
		PopupLoader.PopupDelegate<SimpleMonit> action = delegate(SimpleMonit simpleMonit)
		{
			simpleMonit.Show(Localization.Get("operationInProgressHeader", true), Localization.Get("operationInProgressDescription", true), false);
		};

		PopupLoader.Instance.GetPopup<SimpleMonit>(action, null);
	}

	private void HideOperationInprogressNotification()
	{
		PopupLoader.Instance.HidePopup<SimpleMonit>(null);
	}

	private void HideInfoPanel()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>(null);
	}

	private void DisplayRestoreFinished()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> action = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("PopupRestoreHeader", true), Localization.Get("PopupRestoreDsc", true), false);
		};

		PopupLoader.Instance.GetPopup<ConfirmMonit>(action, null);
		// The result popup (ConfirmMonit) is a different popup type from the progress one
		// (SimpleMonit), so hiding the progress popup here leaves the result on screen.
		this.HideOperationInprogressNotification();
		// Unsubscribing here makes each click handle at most one restore outcome.
		this.UnregisterEvents();
	}

	private void DisplayRestoreFailed(string error)
	{
		PopupLoader.PopupDelegate<ConfirmMonit> action = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get("PopupProblemHeader", true), Localization.Get("PopupRestoreFailedDsc", true), false);
		};

		PopupLoader.Instance.GetPopup<ConfirmMonit>(action, null);
		this.HideOperationInprogressNotification();
		this.UnregisterEvents();
	}
}
