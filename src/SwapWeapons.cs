/*
 * Keeps two weapon slot icons in step with the player's weapon. A click asks PlayerWeapon to
 * switch, and on success the active slot fades in, the other fades out and the container turns to
 * a new angle. Each frame the active slot's ammo counter is refreshed when the bullet count
 * changes.
 */
using UnityEngine;

/// <summary>
/// Handles in game weapon swap between 2 mains.
/// </summary>
public class SwapWeapons : MonoBehaviour {

	public GameWeaponSlot topSlot;
	public GameWeaponSlot bottomslot;

	public PlayerWeapon playerWeapon;
	
	public UIButtonDelegate colliderContainer;

	private bool currentSlotIsTop = true;
	private int lastCurrentBullets = 0;
	
	void Start () {

		// Sniper missions get no click handler, so the slots cannot be swapped there.
		if (ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.sniper) {
			colliderContainer.onClickHandler = OnClick;
		}
		
		topSlot.SetWeaponIcon("weapon");
		bottomslot.SetWeaponIcon("pistol");

		// The top slot starts with the secondary weapon's clip size, and the bottom slot gets the
		// primary's only when one is equipped.
		topSlot.SetAmmoCounter(EquipmentManager.Instance.GetSecondaryWeapon().ClipCapacity);
		WeaponItem primary = EquipmentManager.Instance.GetPrimaryWeapon(); 

		if (primary != null) {
			bottomslot.SetAmmoCounter (primary.ClipCapacity);
		}

		bottomslot.FadeOut ();

	}

	void Update () {

		if (playerWeapon.Initialized) {

			if (currentSlotIsTop){
				if (playerWeapon.CurrentWeaponBulletsLeft != lastCurrentBullets){
				
					topSlot.SetAmmoCounter(playerWeapon.CurrentWeaponBulletsLeft);
				
				}
			}
			else{
				if (playerWeapon.CurrentWeaponBulletsLeft != lastCurrentBullets){

					bottomslot.SetAmmoCounter(playerWeapon.CurrentWeaponBulletsLeft);
				
				}
			}

			// The count is stored after the check, so a counter is written only on frames where
			// the count changed.
			lastCurrentBullets = playerWeapon.CurrentWeaponBulletsLeft;

		}
	}

	/// <summary>
	/// The icons follow each click that switches (or queues a switch of) the weapon.
	/// </summary>
	void OnClick(){
		if (playerWeapon.Switch ()) {
			HandleWeaponSwitch ();
		}
	}

	void HandleWeaponSwitch(){
		// currentSlotIsTop decides which slot Update writes ammo to, so it must flip on every
		// successful switch.
		if (currentSlotIsTop) {
			topSlot.FadeOut();
			bottomslot.FadeIn();
			transform.eulerAngles = new Vector3(0, 0, 90);
			currentSlotIsTop = false;
		}
		else{
			topSlot.FadeIn();
			bottomslot.FadeOut();
			transform.eulerAngles = new Vector3(0, 0, 0);
			currentSlotIsTop = true;
		}
	}



}
