/*
 * A three-way radio control for swipe sensitivity. Each "off" button stores its preset (0.15, 0.2
 * or 0.3) in UserPreferences, dispatches an analytics settings-change event and redraws the
 * buttons. SetRadioButton reads the stored preference back and shows the "on" object for the
 * matching preset, so the display follows the saved value and not this component's field.
 */
using UnityEngine;
using UnityHelpers;

public class SwipeSensivitySwitcher : MonoBehaviour {

	public GameObject lowBtnOn;
	public GameObject normalBtnOn;
	public GameObject highBtnOn;
    
	public GameObject lowBtnOff;
	public GameObject normalBtnOff;
	public GameObject highBtnOff;
	
	/// <summary>
	/// The three presets all lie inside 0.1 to 0.35, so the Clamp calls return them unchanged.
	/// </summary>
	static float maxClamp = 0.35f;
	static float minClamp = 0.1f;
	
	/// <summary>
	/// Static, so every instance shares it; SetRadioButton declares its own local with the same
	/// name and does not read this field.
	/// </summary>
	static float currentValue = 0.15f;
	
	// Use this for initialization
	void Start () {
		SetRadioButton();
		
		// Only the "off" objects get handlers; the visible "on" object marks the current choice.
		lowBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(0.15f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};
		normalBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(0.2f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};
		highBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(0.3f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};
	}
	
	/// <summary>
	/// When we want to change something
	/// </summary>
	void OnEnable ()
	{
		// Redraws each time the panel is shown again, in case the preference changed meanwhile.
		SetRadioButton();
	}

    /// <summary>
    /// Sends information about change of settings to game analytics
    /// </summary>
    private void NotifyAnalytics()
    {
        // Listeners must be registered on Evt<string, string> under this exact name to receive it.
        Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "sensitivity", "user_change");
    }

	/// <summary>
	/// Adapt appearance of radio
	/// </summary>
	private void SetRadioButton()
	{
		// Unity's object check fails for null or destroyed objects, so nothing changes unless all
		// six references are set.
		if(lowBtnOff && normalBtnOff && highBtnOff && lowBtnOn && normalBtnOn && highBtnOn)
		{
			var currentValue = UserPreferences.SwipeSensitivity;
			
			lowBtnOff.SetActive(true);
			normalBtnOff.SetActive(true);
			highBtnOff.SetActive(true);
			
			lowBtnOn.SetActive(false);
			normalBtnOn.SetActive(false);
			highBtnOn.SetActive(false);
			
			// Approximately absorbs float rounding in the stored value; any value that matches
			// neither 0.15 nor 0.2, including 0.3, shows the high button.
			if(Mathf.Approximately(currentValue, 0.15f))
			{
				lowBtnOff.SetActive(false);
				lowBtnOn.SetActive(true);
			}
			else if(Mathf.Approximately(currentValue, 0.2f))
			{
				normalBtnOff.SetActive(false);
				normalBtnOn.SetActive(true);
			}
			else
			{
				highBtnOff.SetActive(false);
				highBtnOn.SetActive(true);
			}
		}
	}
}
