/*
 * Adds a confirm button to SimpleMonit with a replaceable label, a temporary color and a click
 * callback. Each show resets the label to the localized OK text and restores the saved color
 * before applying the caller's label. Show passes its four arguments to base.Show, and
 * ShowDequeuedPopup unpacks them in that same order, casting each by position.
 */
using System;
using Localize = Localization;
using UnityEngine;

using UnityHelpers;

public class ConfirmMonit : SimpleMonit {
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
		// Returns early when the request was queued; the values passed are the ones
		// ShowDequeuedPopup replays later.
		if ( !base.Show( queue, title, message, buttonLabel, queue ) ) return;

		this.ShowPopup();
		this.SetMessage( message );
		this.SetTitle( title );

		// The label is set after ShowPopup has reset it to the default, so a custom label is kept
		// only for this show.
		if ( confirmButtonLabel != null && !String.IsNullOrEmpty( buttonLabel ) ) {
			confirmButtonLabel.text = buttonLabel;
		}
	}

	protected override void ShowPopup() {
		base.ShowPopup();
		SetConfirmButtonDefaultColor();
		SetDefaultButtonLabel();
	}

	public override void Hide() {
		base.Hide();
		
		// Clearing the callback keeps a handler from one show from firing on a later one.
		onConfirmClick = null;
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
			// The nested call stores the custom color again as the saved value, so this line must
			// come after it to leave nothing saved.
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
		// The callback runs before Hide, because Hide clears it.
		if ( onConfirmClick != null ) {
			onConfirmClick( gameObject );
		}

		Hide();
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
