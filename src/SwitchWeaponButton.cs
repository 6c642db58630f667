/*
 * Calls Switch on the PlayerWeapon of the assigned owner whenever the button is clicked. The
 * component is looked up once in Start.
 */
using UnityEngine;

public class SwitchWeaponButton : MonoBehaviour
{

	#region public variables
		public GameObject PlayerWeaponOwner;
	#endregion

	#region private variables
		private PlayerWeapon playerWeapon;
	#endregion
	
	#region unity event handlers
	void Start()
	{
		playerWeapon = PlayerWeaponOwner.GetComponent<PlayerWeapon>();
	}
	#endregion

	#region public event handlers
	void OnClick()
	{
		playerWeapon.Switch();	
	}
	#endregion
}
