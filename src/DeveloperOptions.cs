/*
 * Checks presses on three credit buttons against a fixed seven-step combo; completing the combo
 * flips a developer-options flag stored in PlayerPrefs. A second static flag for an FPS counter is
 * stored the same way, and both setters save at once.
 */
using UnityEngine;

public class DeveloperOptions : MonoBehaviour
{
	public enum CreditButtons
	{
		GALNOVIA,
		DIVE,
		FACTORY
	}

	private const string developerOptionsKey = "DeveloperOptionsUnlocked";

	private const string showFpsCounterKey = "showFpsCounterKey";

	public UIButtonDelegate galnoviaButton;

	public UIButtonDelegate diveButton;

	public UIButtonDelegate factoryButton;

	private readonly CreditButtons[] buttonCombo = new CreditButtons[7]
	{
		CreditButtons.GALNOVIA,
		CreditButtons.GALNOVIA,
		CreditButtons.DIVE,
		CreditButtons.DIVE,
		CreditButtons.FACTORY,
		CreditButtons.FACTORY,
		CreditButtons.GALNOVIA
	};

	/// <summary>
	/// Index of the next expected button in buttonCombo.
	/// </summary>
	private int comboIndex;

	public static bool DevelopersOptionsUnlocked
	{
		get
		{
			// A missing key reads as 0, so both flags start false.
			return PlayerPrefs.GetInt(developerOptionsKey) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(developerOptionsKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public static bool ShowFpsCounter
	{
		get
		{
			return PlayerPrefs.GetInt("showFpsCounterKey") == 1;
		}
		set
		{
			PlayerPrefs.SetInt("showFpsCounterKey", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	private void Start()
	{
		// The credit buttons feed the combo; the stored flag is kept across starts.
		galnoviaButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.GALNOVIA);
		diveButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.DIVE);
		factoryButton.onClickHandler = () => OnComboButtonClicked(CreditButtons.FACTORY);
	}

	private void OnComboButtonClicked(CreditButtons button)
	{
		// A wrong press resets the combo without counting itself as a first step. After two
		// GALNOVIA presses, a third GALNOVIA restarts from zero, not from step one.
		if (buttonCombo[comboIndex] == button)
		{
			comboIndex++;
			// After the seventh correct press the index wraps to 0 and the flag toggles, so
			// entering the combo again switches it back.
			if (comboIndex >= buttonCombo.Length)
			{
				comboIndex = 0;
				DevelopersOptionsUnlocked = !DevelopersOptionsUnlocked;
				DDebug.Log("Developer options set to: " + DevelopersOptionsUnlocked, LogTags.defaultTag);
			}
		}
		else
		{
			comboIndex = 0;
		}
	}
}
