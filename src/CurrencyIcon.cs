/*
 * Shows either the soft or the hard currency icon according to the soft flag; SetSoft changes the
 * flag and refreshes the icons, and HideAll hides both.
 */
using UnityEngine;

public class CurrencyIcon : MonoBehaviour
{
	public GameObject iconSoft;
	public GameObject iconHard;

	public bool soft;	

	private void Start()
	{
		if (iconSoft == null || iconHard == null)
		{
			// Destroys only this component, not the GameObject, so both icons stay as they were.
			Object.Destroy(this);
		} 
		else 
		{
			UpdateIcon();
		}
	}

	public void UpdateIcon()
	{
		if (soft)
		{
			iconSoft.SetActive(true);
			iconHard.SetActive(false);
		} 
		else 
		{
			iconSoft.SetActive(false);
			iconHard.SetActive(true);
		}
	}

	public void SetSoft(bool isSoft)
	{
		soft = isSoft;
		UpdateIcon();
	}

	public void HideAll()
	{
		iconSoft.SetActive(false);
		iconHard.SetActive(false);
	}
}
