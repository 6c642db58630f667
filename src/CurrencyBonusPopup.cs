/*
 * Queued singleton popup that shows a currency amount with a soft or hard currency icon. Its
 * confirm button adds the amount to the matching UserPreferences balance, reports it, hides the
 * popup and calls onBonusCollected. Show stores the amount and type in fields that the click
 * handler reads, so a click credits the values from the latest Show. Hide deactivates the children
 * and hands over to the popup queue through OnOutroFinish.
 */
using UnityEngine;
using UnityHelpers;

public class CurrencyBonusPopup : AbstractSingletonPopup<CurrencyBonusPopup>
{
	public System.Action onBonusCollected;

	public GameObject confirmButtonGO;
	public UIText headerText;
	public UIText descriptionText;
	public UIText currencyAmountText;
	public GameObject hardCurrencyIcon;
	public GameObject softCurrencyIcon;

	private int _currencyAmount;
	private bool _isCurrencySoft;

	public override void Init()
	{
		base.Init();

		// The handler is set once in Init and reads the fields instead of Show's arguments, so one
		// handler serves every showing.
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = () => 
		{
			if (_isCurrencySoft)
			{
				UserPreferences.SoftCurrency += _currencyAmount;
			}
			else
			{
				UserPreferences.HardCurrency += _currencyAmount;
			}

			Evt<bool, int>.Dispatch("GameAnalytics.CurrencyBonusCollected", _isCurrencySoft, _currencyAmount);

			Hide();

			// Runs after Hide, so listeners run after the queue may already have moved on.
			if (onBonusCollected != null) onBonusCollected();
		};
	}

	public virtual void Show(int currencyAmount, bool isCurrencySoft, string header, string message)
	{
		// The four arguments after true are what ShowDequeuedPopup unpacks, in the same order;
		// when the base Show returns false nothing is displayed.
		if (!Show(true, currencyAmount, isCurrencySoft, header, message)) return;

		// Unity's overloaded == makes this true for a destroyed object, so a destroyed popup stops
		// here.
		if (this == null) return;

		// An empty header or message falls back to fixed English text, not a localized string.
		if (string.IsNullOrEmpty(header))
		{
			header = "BONUS";
		}
		
		if (string.IsNullOrEmpty(message))
		{
			message = "CONGRATULATIONS!";
		}
		
		// Hide deactivates the children while the root stays active, so they are switched back on
		// here.
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}

		_currencyAmount = currencyAmount;
		_isCurrencySoft = isCurrencySoft;

		headerText.text = header;
		descriptionText.text = message;
		currencyAmountText.text = currencyAmount.ToString();

		hardCurrencyIcon.SetActive(false);
		softCurrencyIcon.SetActive(false);

		if (isCurrencySoft)
		{
			softCurrencyIcon.SetActive(true);
		}
		else
		{
			hardCurrencyIcon.SetActive(true);
		}

		// The open is reported at once, with no intro animation.
		OnIntroFinish();
	}
	
	public override void Hide()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
		
		OnOutroFinish();
	}
	
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams != null && showParams.Length == 4)
		{
			Show((int)showParams[0], (bool)showParams[1], (string)showParams[2], (string)showParams[3]);
		}
	}
}
