/*
 * Shows a purchase confirmation popup with a price, currency icon, description and optional extra
 * line, and reports the player's choice through callbacks. The item-specific Show overloads build
 * localized text and funnel into the general Show, which first asks the base popup whether it may
 * show and packs its arguments so ShowDequeuedPopup can replay them. The confirm button stays
 * inert until the intro clip finishes, and both buttons blink before acting. Hide cancels any
 * pending auto-close, replays the clip as an outro when one is set, and ends in OnOutroFinish.
 */
using Galnovia.AnimEngine;
using UnityEngine;
using UnityHelpers;

public class ConfirmationPopup : AbstractPopup
{
	public GameObject confirmButton;
	public GameObject cancelButton;
    public AnimationClip animationClip;
	public UIText description;
	public UIText price;
	public UIText additionalInfo;
	public GameObject softCurrency;
	public GameObject hardCurrency;
	public AdjustBoundsToContent contentBoundingWidget;
	public BasicUIAnimManager animManager;

	private static ConfirmationPopup instance = null;
	/// <summary>
	/// Returns the cached instance, otherwise looks up a scene object named ConfirmationPopup and
	/// caches its component; returns null when no such object exists.
	/// </summary>
	public static ConfirmationPopup Instance
	{
		get 
		{
			if (instance != null)
			{
				return instance;
			}
			else
			{
				GameObject go = GameObject.Find("ConfirmationPopup");
				if(go != null)
				{
					instance = go.GetComponent<ConfirmationPopup>();
					return instance;
				}
				else
				{
					return null;
				}
			}
		}
	}

	void Awake()
	{
		// Awake overwrites the cached instance, so the most recently awakened popup is the one
		// Instance returns.
		instance = this;
	}

	void RegisterAnimation(UIAnimation anim)
	{
		if(animManager != null)
		{
			animManager.AddAnimation(anim);
		}
	}

	public void Show(GearItem item, EvtDelegate onSuccess, EvtDelegate onReject = null)
	{
	    if (item is WeaponItem)
	    {
            // Weapons get a localized new-weapon prefix before their name, while other gear shows
            // just its name; the additional info is empty, so that line gets hidden.
            Show(item.Price, item.CurrencyTypeIsSoft, Localization.Get("confirmationDscNewWeapon", true) + " " + item.LocalizedName, string.Empty, onSuccess, onReject);
        }
	    else
	    {
            Show(item.Price, item.CurrencyTypeIsSoft, item.LocalizedName, string.Empty, onSuccess, onReject);
	    }
        
	}

	public void Show(WeaponSkin item, EvtDelegate onSuccess, EvtDelegate onReject = null)
    {
		Show(item.Price, item.CurrencyTypeIsSoft, Localization.Get("confirmationDscNewSkin", true) + " " + item.displayName, string.Empty , onSuccess, onReject);
	}

	public void Show(GearItem item, GearItemUpgrade upgrade, int level, EvtDelegate onSuccess, EvtDelegate onReject = null)
	{
		bool isWeapon = item is WeaponItem;
		int timerValue;
		if (isWeapon)
		{
			timerValue = DailyChallengeController.GetUpgradeDeliveryTimeForWeapon(level);
		}
		else
		{
			timerValue = DailyChallengeController.GetUpgradeDeliveryTimeForPowerup(level);
		}

		string deliveryTimerText = string.Empty;
		if (timerValue > 0)
		{
			// timerValue is in seconds: 125 gives minutes 2 and seconds 5, so the text becomes "2m
			// " followed by " 5s"; 45 gives only " 45s".
			int minutes = timerValue / 60;
			int seconds = timerValue % 60;
			if (minutes > 0)
			{
				deliveryTimerText = minutes.ToString() + "m ";
			}
			if (seconds > 0)
			{
				deliveryTimerText += " " + seconds.ToString() + "s";
			}
		}


		// The delivery line appears only when the delivery time is positive; otherwise the
		// additional info is empty and hidden.
		Show(upgrade.Price, upgrade.currencyTypeIsSoft, Localization.Get("confirmationDscUpgradeLevel", true)+ " " + level, string.IsNullOrEmpty(deliveryTimerText)?string.Empty: Localization.Get("confirmationDscDelivery", true)+ " " + deliveryTimerText, onSuccess, onReject);
	}

    public void CloseAutomaticallyAfterDelay(float delay)
    {
        // The flag is what AutoClosingDelay checks after waiting, and Hide clears it and stops the
        // stored coroutine, so closing manually before the delay cancels the timed close.
        closeAutomatically = true;
        autoClosingDelayCoroutine = AutoClosingDelay(delay);
        StartCoroutine(autoClosingDelayCoroutine);
    }

    System.Collections.IEnumerator AutoClosingDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // If Hide already ran, the flag is false and nothing happens here.
        if (closeAutomatically)
        {
            closeAutomatically = false;
            Hide();
        }
    }

	public void Show(int neededResources, bool currencyIsSoft, string description, string additionalInfo, EvtDelegate onSuccess, EvtDelegate onReject = null)
	{
		// If base.Show declines, nothing below runs; the six arguments are packed in exactly the
		// order ShowDequeuedPopup casts them back.
		if (!base.Show(false, new object[]{neededResources, currencyIsSoft, description, additionalInfo, onSuccess, onReject})) return;
		// Hide deactivates every child, so they are all reactivated before the texts are filled
		// in.
		foreach(Transform child in gameObject.transform)
		{
		    child.gameObject.SetActive (true);
		}
		price.text = neededResources.ToString();
		this.description.text = description;
		this.additionalInfo.text = additionalInfo;
		softCurrency.SetActive(currencyIsSoft);
		hardCurrency.SetActive(!currencyIsSoft);

		gameObject.SetActive(true);

		// Bounds are refreshed here and again at the end, after the additional info line has been
		// shown or hidden, since that toggle changes the content size.
		if (contentBoundingWidget != null) 
		{
		    contentBoundingWidget.Refresh();
		}
		visible = true;

        UIClipAnimation anim = gameObject.SafeComponent<UIClipAnimation>();
		RegisterAnimation(anim);

		// Cancel works at once, even during the intro: it blinks the button, then calls onReject
		// if given and hides the popup.
		cancelButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			UISpriteBlink spriteBlinkAnim = cancelButton.SafeComponent<UISpriteBlink>();
			RegisterAnimation(spriteBlinkAnim);
			spriteBlinkAnim.OnFinished = () =>
			{
				if(onReject != null)
				{
					onReject();
				}
				Hide();
			};
			spriteBlinkAnim.SetAnimationParams(cancelButton, 0f, 0);
			spriteBlinkAnim.Play();
		};

		// Clearing the confirm handler makes taps during the intro do nothing; the real handler is
		// installed only when the intro clip's OnFinished fires.
		confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = () => { };

		anim.OnFinished = () =>
		{
			confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
			{
				UISpriteBlink spriteBlinkAnim = confirmButton.SafeComponent<UISpriteBlink>();
				RegisterAnimation(spriteBlinkAnim);
				spriteBlinkAnim.OnFinished = () =>
				{
					// Hide runs before onSuccess, so the popup is already closing when the
					// callback runs.
					Hide();
					onSuccess();
				};
				spriteBlinkAnim.SetAnimationParams(confirmButton, 0f, 0);
				spriteBlinkAnim.Play();
			};
			OnIntroFinish();
		};

		anim.SetAnimationParams(animationClip, null, 0f, 1.1f);
		anim.Play();

		if(string.IsNullOrEmpty(additionalInfo))
		{
			this.additionalInfo.gameObject.SetActive(false);
		}
		else
		{
			this.additionalInfo.gameObject.SetActive(true);
		}

		if (contentBoundingWidget != null) 
		{
			contentBoundingWidget.Refresh();
		}
	}

    bool visible;
    bool closeAutomatically;
    System.Collections.IEnumerator autoClosingDelayCoroutine;

	override public void Hide()
	{
        // Stopping the pending auto-close here keeps it from calling Hide a second time later.
        if (closeAutomatically)
        {
            closeAutomatically = false;
            StopCoroutine(autoClosingDelayCoroutine);
        }
	    if (visible)
	    {
	        closeAutomatically = false;
            visible = false;
	        // With no clip assigned, the children are hidden immediately instead of after an outro
	        // animation.
	        if (animationClip)
	        {
                UIClipAnimation anim = gameObject.SafeComponent<UIClipAnimation>();
                RegisterAnimation(anim);
                anim.OnFinished = () =>
                {
                    foreach (Transform child in gameObject.transform)
                    {
                        child.gameObject.SetActive(false);
                    }
                    OnOutroFinish();

                };
                anim.SetAnimationParams(animationClip, null, 0f, 1.1f, false);
                anim.Play();
	        }
	        else
	        {
                foreach (Transform child in gameObject.transform)
                {
                    child.gameObject.SetActive(false);
                }
                OnOutroFinish();
            }
	    }
	    else
	    {
	        // Even when the popup is not visible, OnOutroFinish still runs, so the outro
	        // notification is always given.
	        OnOutroFinish();
	    }

	}

	override protected void ShowDequeuedPopup(object[] showParams)
	{
		// Any array other than six elements is ignored; the casts rely on the order packed in
		// Show.
		if(showParams != null && showParams.Length == 6)
		{
			Show(
				(int)showParams [0],
				(bool)showParams [1],
				(string)showParams [2],
				(string)showParams [3],
				(EvtDelegate)showParams [4],
				(EvtDelegate)showParams [5]
				);
		}
	}
}
