/*
 * Adds a cancel button to the confirm popup. The cancel button hides the popup and then notifies
 * its own callback, which ConfirmMonit's Hide does not clear.
 */
using System;
using Localize = Localization;
using UnityEngine;

using UnityHelpers;

public class ConfirmRejectMonit : ConfirmMonit {
	public GameObject cancelButton;

	public Action<GameObject> onCancelClick;

	public void SetCancelButtonVisible( bool visible ) {
		if ( cancelButton != null )
			cancelButton.SetActive( visible );
	}

	public void SetButtonsVisible( bool cancel, bool confirm ) {
		SetCancelButtonVisible( cancel );
		SetConfirmButtonVisible( confirm );
	}

	protected void Awake() {
		// ConfirmMonit's Awake still wires the confirm button first.
		base.Awake();

		if ( cancelButton != null ) {
			cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = InfoPanelOnCancelClick;
		}
	}

	protected virtual void InfoPanelOnCancelClick() {
		// Hide clears only onConfirmClick, so onCancelClick remains set and still runs after
		// hiding.
		Hide();

		if ( onCancelClick != null ) {
			onCancelClick( gameObject );
		}
	}
}
