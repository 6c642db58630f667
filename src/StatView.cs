/*
 * Shows one stat as a name label and a number label; InitializeStatView sets both, and UpdateView
 * later refreshes only the number.
 */
using UnityEngine;

/// <summary>
/// Used for the chart inside ShopController.cs
/// </summary>
public class StatView : MonoBehaviour {

	[SerializeField]
	private UILabel statDescription;
	[SerializeField]
	private UILabel statValueLabel;

	public void InitializeStatView(string statName, int statValue){
		statDescription.text = statName;
		statValueLabel.text = statValue.ToString();
	}

	public void UpdateView(int statValue){
		statValueLabel.text = statValue.ToString();
	}
}
