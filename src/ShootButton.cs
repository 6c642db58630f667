/*
 * Forwards press, drag and release input to the PlayerWeapon on the assigned owner, starting or
 * stopping fire only while the weapon reports ShootingEnabled. If no owner is set, Start logs an
 * error and every handler does nothing.
 */
using UnityEngine;

public class ShootButton : MonoBehaviour 
{

	#region public variables
		public GameObject PlayerWeaponOwner;
	#endregion

	#region private variables
		private PlayerWeapon weaponController;
	#endregion
	
	#region unity event handlers
	void Start()
	{
		if (PlayerWeaponOwner == null)
		{
			DDebug.LogError("Player weapon owner was not set.");
			return;
		}
		this.weaponController 	= PlayerWeaponOwner.GetComponent<PlayerWeapon>();
	}
	#endregion

	#region public event handlers
	void OnPress(bool isDown)
	{
		if(this.weaponController != null && weaponController.ShootingEnabled)
		{
			if (isDown == true) 
			{
				this.weaponController.ShootStart();
			} 
			else 
			{
				this.weaponController.ShootStop();
			}
		}
	}

	void OnDrag()
	{
		if(this.weaponController != null && weaponController.ShootingEnabled)
		{
			this.weaponController.ShootStart();
		}
	}

	void OnRelease()
	{
		if(this.weaponController != null && weaponController.ShootingEnabled)
		{
			this.weaponController.ShootStop();
		}
	}


	void OnDisable()
	{
		// Stops firing if the button is disabled while it is held down.
		OnPress(false);
	}
	#endregion
}
