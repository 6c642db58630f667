/*
 * Shows a discount label; the percent is truncated, so 25.7 displays -25%.
 */
using UnityEngine;

public class PromoCloud : MonoBehaviour
{
	[SerializeField]
	private UILabel _Label;

	public void Awake()
	{
	}

	public void SetPromo(float percent)
	{
		_Label.text = "-" + (int)percent + "%";
	}
}
