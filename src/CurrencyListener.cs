/*
 * Shows the player's soft or hard currency on a UILabel or UIText on the same object, and eases
 * the shown number toward the stored total every frame with SmoothDamp. UpdateCurrency is
 * subscribed to the named event while the object is enabled; when no event name is set, it is
 * called every frame with the current total instead. When the value changes and anim is set, it
 * plays a scale pulse on this object and a slide-in on the optional icon, aborting any run still
 * in progress.
 */
using UnityEngine;
using UnityHelpers;

public class CurrencyListener : MonoBehaviour {
	public bool soft;
	public string customEvent;
	public bool anim;
	public GameObject icon;
	
	/// <summary>
	/// Starts at -1 so the first UpdateCurrency call with any non-negative total counts as a change
	/// and animates.
	/// </summary>
	private int theValue = -1;
	
	/// <summary>
	/// Rounds the stored float totals to whole units; soft chooses which total is read.
	/// </summary>
	int Currency
    {
		get {
			if(soft)
				return Mathf.RoundToInt(UserPreferences.SoftCurrency);
			else
				return Mathf.RoundToInt(UserPreferences.HardCurrency);
		}
	}
	
	UILabel label;
	UIText text;
	Vector3 originalScale;
	Vector3 originalIconPosition = Vector3.zero;
	float currentValue;
	float velocity;
	int refreshOnEnable;
	
	// Use this for initialization
	void OnEnable() {
		label = GetComponent<UILabel>();
		text = GetComponent<UIText>();
		originalScale = transform.localScale;
		
		if(icon != null)
			originalIconPosition = icon.transform.localPosition;
		
		if(label != null)
			label.text = Currency.ToString();
		else
			text.text = Currency.ToString();
		// Seeding the smoothed value with the real total means enabling shows the number at once
		// instead of counting up from zero.
		currentValue = Currency;
		EvtBase<EvtDelegate<int>>.Register(customEvent, UpdateCurrency);
		
		refreshOnEnable = 0;
	}
	
	void OnDisable()
    {
        EvtBase<EvtDelegate<int>>.Unregister(customEvent, UpdateCurrency);
	}
	
	void OnDestroy()
    {
		StopAllCoroutines();
	}
	
	Action currentAnim;
	Action currentIconAnim;
	
	// Update is called once per frame
	void Update() {		
		string number=label == null?text.text:label.text;
		
		if(string.IsNullOrEmpty(customEvent)) {
			UpdateCurrency(Currency);	
		}
		// A 0.2 s smoothing time with a rounded display: a jump from 100 to 150 climbs over a few
		// frames and then settles on 150.
		currentValue = Mathf.SmoothDamp(currentValue, Currency, ref velocity, 0.2f);
		
		if(label != null)
			label.text = Mathf.RoundToInt(currentValue).ToString();
		else
			text.text = Mathf.RoundToInt(currentValue).ToString();
	}
	
	void UpdateCurrency(int newValueInt) {
		// While the object is inactive no animation starts, and the value is only parked in
		// refreshOnEnable, which OnEnable sets back to 0.
		if(!gameObject.activeInHierarchy) {
			refreshOnEnable = newValueInt;
			return;
		}
		
		if(theValue != newValueInt) {
			theValue = newValueInt;
			
			if(anim) {
				if(currentAnim != null) {
					currentAnim.Abort();
					currentAnim = null;
				}
				// Pops to 120% in 0.05 s and eases back over 0.3 s; the final Call clears
				// currentAnim so a later change has nothing left to abort.
				var scaleUpPos = originalScale * 1.2f;
				currentAnim = new Sequence(
					new ScaleTo(scaleUpPos, 0.05f , false),
					new EaseExponentialOut(new ScaleTo(originalScale, 0.3f , false)),
					new Call(()=>{currentAnim = null;})
				);
				if(gameObject != null && gameObject.activeSelf)
					currentAnim.Start(gameObject);
				
				
				if(icon != null) {
					// The icon jumps 10 units left instantly (duration 0) and then eases back to
					// its recorded position.
					var transto = originalIconPosition + Vector3.left * 10;
				
					if(currentIconAnim != null) {
						currentIconAnim.Abort();
						currentIconAnim = null;
					}
					currentIconAnim = new Sequence(
						new MoveLocalTo(transto, 0, false),
						new EaseExponentialOut(new MoveLocalTo(originalIconPosition, 0.3f , false)),
						new Call(()=>{currentIconAnim = null;})
					);
					if(icon != null && icon.activeSelf)
						currentIconAnim.Start(icon);
				}
			}
				
		}
	}
}
