/*
 * Shows a tutorial or suggestion popup, either from explicit strings or from a
 * MenuTutorialPopupType preset, and rewires the OK and cancel handlers on every show. Both public
 * Show overloads first ask the base popup class whether they may show. They then fill in the
 * title, text and buttons, store the hide callback and call the private Show, which plays the
 * intro clip. Hide plays the clip with its last argument false. When that finishes it deactivates
 * the popup, runs onHideDel and dispatches POPUP_HIDDEN before OnOutroFinish. ShowDequeuedPopup
 * replays stored parameter arrays into the matching overload.
 */
using System;
using UnityEngine;
using Galnovia.AnimEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class MenuTutorialPopup : AbstractSingletonPopup<MenuTutorialPopup> {
	/// <summary>
	/// Names dispatched through Evt: POPUP_SHOWED after the intro animation, POPUP_HIDDEN after the
	/// outro.
	/// </summary>
	public struct Event{
		public const string POPUP_SHOWED = "MenuTutorialPopup.POPUP_SHOWED";
		public const string POPUP_HIDDEN = "MenuTutorialPopup.POPUP_CLOSED";
	}

	/// <summary>
	/// Only upgrade, useBoostHint, switchWeapons, firstSpecOps, firstBoss, waitForSpecOps,
	/// waitForBoss, metroUnlocked and weaponForNewWorld get content in Show(type). NO_POPUP returns
	/// before anything happens, and any other value shows with the text and handlers left from the
	/// previous show.
	/// </summary>
	public enum MenuTutorialPopupType{
		firstEntryPopup, 
		goToArsenal,
		firstSoloMission,
		secondTutorialMission,
		secondTutorialMissionFromMenu,
		firstSurvivalMission,
		buyingBoosts,
		map,
		upgradeFirstEnter,
		upgrade,
		firstSpecOps,
		firstBoss,
		NO_POPUP,
		waitForSpecOps,
		waitForBoss,
		switchWeapons,
		metroUnlocked,
		weaponForNewWorld,
		useBoostHint,
	};

	public struct PopupContent {
		public string title;
		public string description;
		public string buttonDesc;
	}

	UIPanel panel;
	public UIText title;	
	public UIText description;
	public GameObject okButton;
	public UIText okButtonLabel;	
	public GameObject cancelButton;
	public UIText cancelButtonLabel;
	public GameObject eaglesIcon;
	public GameObject lightningIcon;
	public UIText shortDescription;
	public GameObject blocker;

	public AnimationClip animationClip;
	/// <summary>
	/// Invoked once the outro animation finishes; each Show overwrites it with its own argument,
	/// null included.
	/// </summary>
	public OnHide onHideDel;

	public delegate void OnHide();

	public delegate void OnConfirm();

	/// <summary>
	/// Title text without the color tag, reported to analytics on intro and outro; it keeps this
	/// default until DisplayTitle first runs.
	/// </summary>
	string _currTitle = "MenuTutorialPopupNoTitle";

	/// <summary>
	/// Leaves the root hidden but each child active, so the layout only needs the root switched on
	/// to appear.
	/// </summary>
	public override void Init(){
		base.Init ();
		gameObject.SetActive (false);
		foreach(Transform child in gameObject.transform) {
			child.gameObject.SetActive(true);
		}
		panel = GetComponent<UIPanel> ();
	}

	public void Show(string title, string content, string confirmBtnLabel = "OK", string viewToShowOnConfirm = "", string cancelBtnLabel = "", OnHide pOnHideDel = null, OnConfirm onConfirm = null, string[] displayOnlyOn = null)
	{
		// Scene names are compared case-insensitively, e.g. {"MainMenu"} matches an active scene
		// named mainmenu; in any other scene the call returns before reaching the base class.
		if (displayOnlyOn != null) {
			string currentSceneName = SceneManager.GetActiveScene ().name.ToLower ();
			bool found = false;
			foreach (var sceneName in displayOnlyOn) {
				if (sceneName.ToLower () == currentSceneName) {
					found = true;
					break;
				}
			}

			if (!found) {
				return;
			}
		}

		// The seven values after the flag are the same seven ShowDequeuedPopup unpacks from an
		// array of length 7; when the base returns false the popup is left untouched.
		if (!base.Show(true, title, content, confirmBtnLabel, viewToShowOnConfirm, cancelBtnLabel, pOnHideDel, onConfirm))
			return;
		
		// Uppercased and shown in the default green.
		DisplayTitle (title.ToUpper());

		description.text = content;
		SetOKButton (confirmBtnLabel.ToUpper ());
		// A null or empty label hides the cancel button; otherwise cancel only hides the popup and
		// never runs onConfirm.
		if (string.IsNullOrEmpty (cancelBtnLabel)) {
			SetCancelButton (false);
		} else {
			SetCancelButton (cancelBtnLabel.ToUpper ());
			cancelButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
				Hide();
			};
		}

		// Assigning replaces the handler from any earlier show. Navigation happens only for a
		// non-empty view that UIMap knows: outside the MainMenu scene the main menu is loaded with
		// that view, and inside it the view is shown directly. onConfirm then runs and the popup
		// hides.
		okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
			if(!string.IsNullOrEmpty(viewToShowOnConfirm) && UIMap.NodeExists(viewToShowOnConfirm)) {
				if (!SceneHelpers.IsCurrentScene("MainMenu")) {
					SceneLoader.Instance.LoadMainMenu(viewToShowOnConfirm);
				} else {
					UIMap.Show(viewToShowOnConfirm);
				}
			}

			if (onConfirm != null) {
				onConfirm();
			}
			Hide ();
		};
		if (eaglesIcon != null)
			eaglesIcon.SetActive (false);

		this.onHideDel = pOnHideDel;

		Show ();
	}

	public void Show(MenuTutorialPopupType type, OnHide pOnHideDel = null)
	{
		if (type == MenuTutorialPopupType.NO_POPUP) {
			return;
		}

		if (!base.Show(true, type, pOnHideDel))
			return;
		
		if (eaglesIcon != null)
			eaglesIcon.SetActive (false);
		// Hidden first, so only presets that call SetCancelButton with a label show a cancel
		// button.
		SetCancelButton (false);
		switch (type) {
			// Each button waits for its UISpriteBlink to finish before acting; here OK hides the
			// popup and then loads the main menu on the weaponUpgrade view.
			case MenuTutorialPopupType.upgrade:
				DisplayTitle(Localization.Get("SuggestionPopupUpgradeHeader"), PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
				description.text = Localization.Get("SuggestionPopupUpgradeDsc");
				SetOKButton (Localization.Get("overviewUpgrade"), PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
				SetCancelButton (Localization.Get("SuggestionPopupCloseButton"));
				cancelButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = cancelButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
						SceneLoader.Instance.LoadMainMenu("weaponUpgrade");
					};
					blink.Play();
				};
			break;
			// OK replays the current challenge mission and set directly, without a blink or a Hide
			// in this handler.
			case MenuTutorialPopupType.useBoostHint:
				DisplayTitle(Localization.Get("SuggestionPopupBoostHeader"), PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
				description.text = Localization.Get("SuggestionPopupBoostDsc");
				SetOKButton (Localization.Get("SuggestionPopupRetryButton"), PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
				SetCancelButton (Localization.Get("SuggestionPopupCloseButton"));
				cancelButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = cancelButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {					
					ChallengeMissionSlot.PlayMission( MonoSingleton<ChallengeBalance>.instance.currentMission, MonoSingleton<ChallengeBalance>.instance.currentSet, true, true );
				};		
			break;
			// This preset and the next five are OK-only notices with the default green title; OK
			// blinks, then hides.
			case MenuTutorialPopupType.switchWeapons:
				DisplayTitle(Localization.Get("SuggestionPopupWeaponSwitchHeader"));
				description.text = Localization.Get("SuggestionPopupWeaponSwitchHeaderDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};			
			break;
			case MenuTutorialPopupType.firstSpecOps:
				DisplayTitle(Localization.Get("SuggestionPopupSpecOpsHeader"));
				description.text = Localization.Get("SuggestionPopupSpecOpsDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
			break;
			case MenuTutorialPopupType.firstBoss:
				DisplayTitle(Localization.Get("SuggestionPopupBossHeader"));
				description.text = Localization.Get("SuggestionPopupBossDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};			
			break;
			case MenuTutorialPopupType.waitForSpecOps:
				DisplayTitle(Localization.Get("SuggestionPopupSpecOpsHeader"));
				description.text = Localization.Get("SuggestionPopupSpecOpsUnlockDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
			break;
			case MenuTutorialPopupType.waitForBoss:
				DisplayTitle(Localization.Get("SuggestionPopupBossHeader"));
				description.text = Localization.Get("SuggestionPopupBossUnlockDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
			break;
			case MenuTutorialPopupType.metroUnlocked:
				DisplayTitle(Localization.Get("mapMetro"));
				description.text = Localization.Get("SuggestionPopupMetroUnlockDsc");
				SetOKButton (Localization.Get("okButton"));	
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = okButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
			break;
			// Orange title, an OK button labelled with the arsenal text, and a cancel button that
			// blinks and then hides.
			case MenuTutorialPopupType.weaponForNewWorld:
				DisplayTitle(Localization.Get("SuggestionPopupNewWeaponHeader"), PredefinedColor.GetColor(PredefinedColor.COLOR.ORANGE));
				description.text = Localization.Get("SuggestionPopupNewWeaponDsc");
				SetOKButton (Localization.Get("overviewArsenal"), PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
				SetCancelButton (Localization.Get("SuggestionPopupCloseButton"));
				cancelButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
					var blink = cancelButton.SafeComponent<UISpriteBlink>();
					blink.OnFinished = delegate() {
						Hide();
					};
					blink.Play();
				};
				okButton.SafeComponent<UIButtonDelegate> ().onClickHandler = delegate() {
				};
			break;
		}

		onHideDel = pOnHideDel;

		Show ();
	}

	/// <summary>
	/// A count above zero shows the lightning icon and swaps the long description for
	/// shortDescription, copying its text; zero or less restores the long layout. The private Show
	/// resets this to 0, so a positive count must be set after showing.
	/// </summary>
	public void SetLightnings(int numLightnings)
	{
		if (numLightnings <= 0) {
			lightningIcon.SetActive (false);
			shortDescription.gameObject.SetActive (false);
			description.gameObject.SetActive (true);
		} else {
			lightningIcon.SetActive (true);
			shortDescription.gameObject.SetActive (true);
			description.gameObject.SetActive (false);
			shortDescription.text = description.text;
		}		
	}

	void DisplayTitle(String text)
	{
		DisplayTitle (text, PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
	}
	/// <summary>
	/// Prepends a bracketed hex color tag from color.ToHexString() to the visible text, while
	/// _currTitle keeps the bare text for analytics.
	/// </summary>
	void DisplayTitle(String text, Color color)
	{		
		title.text = "[" + color.ToHexString () + "]" + text;
		_currTitle = text;
	}

	void SetOKButton(String label)
	{
		SetOKButton (label, PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN));
	}
	/// <summary>
	/// Tints the button's UISprite, not its label.
	/// </summary>
	void SetOKButton(String label, Color buttonColor)
	{
		okButtonLabel.text = label;	
		okButton.GetComponent<UISprite>().color = buttonColor;
	}
	void SetCancelButton(bool visible) {
		cancelButton.SetActive (visible);
	}
	void SetCancelButton(String label) {
		SetCancelButton (true);
		cancelButtonLabel.text = label;
	}

	/// <summary>
	/// Resets to the long-description layout, then plays the intro clip with arguments 0 and 1.2;
	/// when it finishes OnIntroFinish runs before POPUP_SHOWED is dispatched.
	/// </summary>
	void Show()
	{
		gameObject.SetActive (true);
		SetLightnings (0);

		// ENABLE CHILDREN BEFORE DOING IT WITH SAFE COMPONENT
		foreach(Transform child in gameObject.transform) child.gameObject.SetActive(true);

		var anim = gameObject.SafeComponent<UIClipAnimation> ();
		anim.SetAnimationParams (animationClip, gameObject, 0f, 1.2f, true);
		anim.OnFinished =  delegate() {
			OnIntroFinish();
			Evt.Dispatch(Event.POPUP_SHOWED);
		};
		anim.Play ();
	}

	/// <summary>
	/// Does nothing while the popup is inactive, so onHideDel, POPUP_HIDDEN and OnOutroFinish run
	/// only for a popup that is showing; the object is deactivated before the callback runs.
	/// </summary>
	public override void Hide()
	{
		UIClipAnimation anim = gameObject.SafeComponent<UIClipAnimation> ();
		if (gameObject.activeSelf) {
			anim.SetAnimationParams (animationClip, gameObject, 0f, 1.2f, false);
			anim.OnFinished = delegate() {
				gameObject.SetActive (false);
				if (onHideDel != null)
					onHideDel ();
				Evt.Dispatch(Event.POPUP_HIDDEN);
				OnOutroFinish();
			};
			anim.Play ();
		}
	}

	/// <summary>
	/// Arrays of length 7 go to the string overload with no scene filter, and arrays of length 2 go
	/// to the preset overload; null or any other length is ignored. A cast throws if an element has
	/// another type, and a null element passes only for string and delegate slots.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams) {
		if (showParams != null) {
			if(showParams.Length == 7) {
				Show(
					(string)showParams[0],
					(string)showParams[1],
					(string)showParams[2],
					(string)showParams[3],
					(string)showParams[4],
					(OnHide)showParams[5],
					(OnConfirm)showParams[6],
					null
				);
			}
			else if(showParams.Length == 2) {
				Show( 
					(MenuTutorialPopupType)showParams[0],
					(OnHide)showParams[1]
				);
			}
		}
	}

	/// <summary>
	/// Reports the title to analytics and blocks the popup canvas once the intro has played.
	/// </summary>
	protected override void OnIntroFinish() {
		ReportPopupToAnalytics (_currTitle);
		PopupCanvasBlocker.Block ();
	}

	/// <summary>
	/// Reports the close, unregisters this popup, lets the base show the next queued popup, then
	/// unblocks the canvas.
	/// </summary>
	protected override void OnOutroFinish() {
		ReportPopupClosedToAnalytics (_currTitle);
		UnregisterThisPopupDisplayed ();
		ShowQueuedPopupIfNeeded ();
		PopupCanvasBlocker.Unblock ();
	}
}
