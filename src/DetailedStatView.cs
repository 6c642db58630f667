/*
 * Fills a circular indicator and its labels for one stat, from either a value and a maximum or two
 * counts whose sum is the whole. The Initialize methods set the name, the icon and the percentage
 * mode. The Update methods reuse the stored mode, which stays false until an Initialize call sets
 * it.
 */
using UnityEngine;

public class DetailedStatView : MonoBehaviour
{
	[SerializeField]
	private UISprite circleFill;
	[SerializeField]
	private UITexture statIcon;
	[SerializeField]
	private UILabel topLabel;
	[SerializeField]
	private UILabel bottomLabel;

	private bool showPercentage;

	public void InitializeDetailedView(string statName, float statValue, float statValueMax, Texture icon, bool showPercentage = false)
	{
		// A zero maximum gives an empty fill instead of a division; otherwise 30 of 120 fills
		// 0.25.
		if(statValueMax != 0f)
		{
			circleFill.fillAmount = statValue / statValueMax;
		}
		else
		{
			circleFill.fillAmount = 0f;
		}
		topLabel.text = statName;
		statIcon.mainTexture = icon;

		this.showPercentage = showPercentage;
		// Percentage mode reads statValue itself as a fraction and ignores the maximum, so 0.456
		// shows 46%.
		if(showPercentage) {
			bottomLabel.text = Mathf.RoundToInt(statValue * 100f) + "%";
		} else {
			bottomLabel.text = statValue + " / " + statValueMax;
		}
	}

	public void InitializeDetailedViewWithTwoValues(string statName, int statValue, int secondStatValue, Texture icon, bool showPercentage = false)
	{
		if (secondStatValue + statValue != 0)
		{
			// The fill is statValue's share of the sum. For example, 3 and 1 gives 0.75. The guard
			// checks the sum, so when both are 0 the fill is 0 and there is no
			// division.
			circleFill.fillAmount = (float)statValue / (float)(secondStatValue + statValue);
		}
		else
		{
			circleFill.fillAmount = 0f;
		}
		topLabel.text = statName;
		statIcon.mainTexture = icon;

		this.showPercentage = showPercentage;
		if (showPercentage) {
			// The percentage comes from the fill, so values of 3 and 1 show 75%.
			bottomLabel.text = Mathf.RoundToInt(circleFill.fillAmount * 100f) + "%";
		} else {
			bottomLabel.text = statValue + " / " + secondStatValue;
		}
	}

	public void UpdateStatView(float statValue, float statValueMax)
	{
		if (statValueMax != 0f)
		{
			circleFill.fillAmount = statValue / statValueMax;
		}
		else
		{
			circleFill.fillAmount = 0f;
		}
		if(showPercentage) {
			bottomLabel.text = Mathf.RoundToInt(statValue * 100f) + "%";
		} else {
			bottomLabel.text = statValue + " / " + statValueMax;
		}
	}

	public void UpdateStatViewWithTwoValues(int statValue, int secondStatValue)
	{
		if (secondStatValue + statValue != 0)
		{
			circleFill.fillAmount = (float)statValue / (float)(secondStatValue + statValue);
		}
		else
		{
			circleFill.fillAmount = 0f;
		}
		if (showPercentage)
		{
			bottomLabel.text = Mathf.RoundToInt(circleFill.fillAmount * 100f) + "%";
		}
		else
		{
			bottomLabel.text = statValue + " / " + secondStatValue;
		}
	}
}
