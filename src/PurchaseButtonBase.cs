/*
 * Base for store-pack buttons. It holds the button ID, the localized currency names, an optional
 * countdown and a single click callback that receives the ID. Subclasses fill in the virtual
 * setters, and SetTimer dispatches TIME_OUT with the ID when the countdown ends.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityHelpers;

public abstract class PurchaseButtonBase : MonoBehaviour 
{
	[SerializeField]
	private PromoTimer promoTimer = null;

	protected Action<int> clickHandler;

	protected int _buttonID;
	
	protected bool _enabled = true;
	public bool Enabled
	{
		get { return _enabled; }
		set { _enabled = value; }
	}
	
	public int ButtonID {get{return _buttonID;}}
	
	protected string _softName = string.Empty;
	protected string _hardName = string.Empty;

	public virtual void Awake()
	{
		// The names are read here, so subclasses overriding Awake must call the base first, as
		// PurchaseButton does.
		_softName = Localization.Get ("coins");
		_hardName = Localization.Get ("eagles");
	}

	public virtual void SetTradableGoods(int buttonID, TradableGoods goods){}
	public virtual void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods){}

	public virtual void SetBackgroundTint(byte r = 255, byte g = 64, byte b = 0){}
	public virtual void SetTimeout(long startTime, int duration){}

	public void AddClickHandler(Action<int> clickHandler)
	{
		// Replaces any earlier handler; only one is kept.
		this.clickHandler = clickHandler;
	}
	
	public void OnClick()
	{			
		// Clicks do nothing while disabled or before a handler has been added.
		if(clickHandler != null && _enabled)
			clickHandler(_buttonID);
	}

	protected void SetTimer(long promotionStartTime, int promotionDuration, UILabel timeDisplay)
    {
        if (promoTimer != null)
        {
            promoTimer.SetTimer(promotionStartTime, promotionDuration, timeDisplay, PromoTimer.DisplayMode.labeled, () => { Evt<int>.Dispatch(Events.TIME_OUT, _buttonID); });
        }
    }

	protected string BuildCurrencyLabel(float value, string name)
	{
		Color hardCurrencyColor = PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
		Color softCurrencyColor = Color.white;
		
		string hardCurrencyColorText = "["+hardCurrencyColor.ToHexString()+"]";
		string softCurrencyColorText = "["+softCurrencyColor.ToHexString()+"] ";
		
		// The amount is yellow, followed by white, a space and the name. N0 in sv-SE culture
		// rounds to whole numbers and groups thousands with a space, so 12500 becomes 12 500.
		return hardCurrencyColorText+value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE"))+softCurrencyColorText+name;
	}

	public struct Events
	{
		public const string TIME_OUT 		= "PurchaseButtonBase.TIME_OUT";
	}
}
