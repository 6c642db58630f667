/*
 * Works like the confirm popup without a title: it shows a message, an optional confirm label, and
 * restores the saved button color on each show. Hide is overridden with an empty body, and a
 * confirm click only invokes the callback, so neither this class nor the button hides the popup.
 */
using System;
using Localize = Localization;
using UnityEngine;

using UnityHelpers;

public class ConfirmUpdateMonit : SimpleMonit {
	public GameObject confirmButton;
	public UIText confirmButtonLabel;

	// Callbacks
	public Action<GameObject> onConfirmClick;

	private Color? _defaultConfirmButtonColor;

	public void SetConfirmButtonVisible( bool visible ) {
		if ( confirmButton != null )
			confirmButton.SetActive( visible );
	}

	protected override void Awake() {
		base.Awake();

		SetDefaultButtonAction();
	}

	public virtual void Show( string title, string message, string buttonLabel, bool queue = false ) {
		// Returns early when the request was queued; ShowDequeuedPopup later unpacks these four
		// values in this order.
		if ( !base.Show( queue, title, message, buttonLabel, queue ) ) return;

		this.ShowPopup();
		this.SetMessage( message );

		// This runs after ShowPopup has reset the label to the localized OK text, so a custom
		// label applies only to this show.
		if ( confirmButtonLabel != null && !String.IsNullOrEmpty( buttonLabel ) ) {
			confirmButtonLabel.text = buttonLabel;
		}
	}

	protected override void ShowPopup() {
		base.ShowPopup();
		SetConfirmButtonDefaultColor();
		SetDefaultButtonLabel();
	}

	/// <summary>
	/// The empty body replaces the inherited Hide, so calling Hide on this popup does nothing, and
	/// the callback is never cleared.
	/// </summary>
	public override void Hide() {
	}

	public void SetConfirmButtonColor( Color color ) {
		if ( confirmButton != null ) {
			PredefinedColor confirmColour = confirmButton.GetComponent<PredefinedColor>();
			if ( confirmColour != null ) {
				// Saves the color being replaced, so SetConfirmButtonDefaultColor can restore it.
				_defaultConfirmButtonColor = confirmColour.GetCurrentColor();
				confirmColour.SetColor( color );
			} else {
				UISprite sprite = confirmButton.GetComponent<UISprite>();
				if ( sprite != null ) {
					_defaultConfirmButtonColor = sprite.color;
					sprite.color = color;
				}
			}
		}
	}

	public void SetConfirmButtonDefaultColor() {
		if ( _defaultConfirmButtonColor != null ) {
			SetConfirmButtonColor( _defaultConfirmButtonColor.Value );
			// The nested call stores the custom color again as the saved value, so clearing it
			// afterwards is required.
			_defaultConfirmButtonColor = null;
		}
	}

	private void SetDefaultButtonLabel() {
		if ( confirmButtonLabel != null ) {
			confirmButtonLabel.text = Localize.Get( "okbutton" );
		}
	}

	private void SetDefaultButtonAction() {
		if ( confirmButton != null ) {
			confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = InfoPanelOnConfirmClick;
		}
	}

	protected void InfoPanelOnConfirmClick() {
		// Unlike ConfirmMonit, the popup stays open after the callback runs.
		if ( onConfirmClick != null ) {
			onConfirmClick( gameObject );
		}
	}

	protected override void ShowDequeuedPopup(object[] showParams) {
		base.ShowDequeuedPopup(showParams);

		// Any array that is null or does not have exactly four elements is ignored.
		if ( showParams != null && showParams.Length == 4 ) {
			Show(	(string)showParams[0],
					(string)showParams[1],
					(string)showParams[2],
					(bool)showParams[3]
			);
		}
	}
}
