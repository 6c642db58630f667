/*
 * Shows a message that counts down each frame to when a bonus becomes available and hides itself
 * when the timer reaches zero. Without a timer function it shows a fixed localized text, and a
 * confirm button closes it and then notifies the caller.
 */
using System;
using UnityEngine;
using Localize = Localization;

using UnityHelpers;

public class BonusInfoMonit : SimpleMonit {
	public delegate long TimerFunction();
	public TimerFunction timerFunction;

	public GameObject confirmButton;
	
	// Callbacks
	public Action<GameObject> onConfirmClick;

	public void SetConfirmButtonVisible( bool visible ) {
		if ( confirmButton != null )
			confirmButton.SetActive( visible );
	}

	protected override void Awake() {
		base.Awake();

		if ( confirmButton != null ) {
			confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = InfoPanelOnConfirmClick;
		}
	}

	public void Update() {
		if ( timerFunction != null ) {
			// The value is treated as seconds and negatives are clamped to zero; for example, 3725
			// formats as 01:02:05.
			long currBonusTimer = Math.Max( timerFunction(), 0 );
			string timerText = string.Format( "{0:00}:{1:00}:{2:00}", currBonusTimer / 3600, ( currBonusTimer / 60 ) % 60, currBonusTimer % 60 );
			message.text = Localize.Get( "bonusWillBeAvailableIn" ) + " [F67B01]" + timerText + "[-]";
			if ( currBonusTimer <= 0 ) {
				Hide();
			}
		} else {
			message.text = Localize.Get( "starbonuswithtimer" );
		}
	}
	
	protected void InfoPanelOnConfirmClick() {
		// Hide runs before the callback is invoked.
		Hide();
		
		if ( onConfirmClick != null ) {
			onConfirmClick( gameObject );
		}
	}
}
