/*
 * A UI map button that opens the arsenal screen preselected to a weapon's category. The slot flags
 * pick the primary or secondary weapon. Otherwise it picks the sniper rifle for sniper missions,
 * or compares the equipped weapons against the mission's recommended power. It can also retarget a
 * linked back button to "worldView" or "overview".
 */
using UnityEngine;

public class ArsenalButton : UIMapButton 
{
	public bool goToTopSlot;
	public bool goToBottomSlot;
	[SerializeField]
	private UIMapButton uiMapButtonBack;
	public bool backToMissionMenu;
	public ChallengeMission   mission;

	protected override void Awake()
	{
		ViewName = "assaultRifleTab";
	 	base.Awake();
	}

	public override void OnClick()
	{
		if(uiMapButtonBack != null)
		{
			if(backToMissionMenu)
			{
				uiMapButtonBack.ViewName = "worldView";
			}
			else
			{
				uiMapButtonBack.ViewName = "overview";
			}
		}
		WeaponItem weaponToShow = null;
		if (goToBottomSlot)
		{
			WeaponItem bottom = EquipmentManager.Instance.GetPrimaryWeapon();
			ViewName = bottom == null ? "assaultRifleTab"
				: GearItem.GetUIMapNodeFor(bottom.category);
			EquipmentManager.Instance.itemToShow = bottom;
			weaponToShow = bottom;
		}
		else if (goToTopSlot)
		{
            WeaponItem top = EquipmentManager.Instance.GetSecondaryWeapon();
            ViewName = top == null ? "assaultRifleTab" : GearItem.GetUIMapNodeFor(top.category);
			EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetSecondaryWeapon();
			weaponToShow = top;
		}
		else if (gameObject.activeInHierarchy)
		{
			// The secondary is shown when its max power exceeds the recommendation and its power
			// is at least the primary's, or when the primary is a pistol. Example: recommended 50,
			// secondary max 60, secondary power 40 against primary 35 picks the secondary. Without
			// a mission the threshold is 0.
			int recommendedWeaponPower = mission == null ? 0 : mission.RecommendedWeaponPower;
			if (mission != null && mission.missionType == ChallengeMission.Type.sniper )
			{
				weaponToShow = EquipmentManager.Instance.CurrentSniperRifle();
			}
			else if (
					(
						EquipmentManager.Instance.GetSecondaryWeapon() != null
						&& EquipmentManager.Instance.GetSecondaryWeapon().MaxWeaponPower > recommendedWeaponPower 
					    && EquipmentManager.Instance.GetSecondaryWeaponPower() >= EquipmentManager.Instance.GetPrimaryWeaponPower() 
				    ) || (EquipmentManager.Instance.GetPrimaryWeapon() != null
						&& EquipmentManager.Instance.GetPrimaryWeapon().category == GearItem.GearItemCategory.PISTOL)
			)
			{
				weaponToShow = EquipmentManager.Instance.GetSecondaryWeapon();
			}
			else 
			{
				weaponToShow = EquipmentManager.Instance.GetPrimaryWeapon();
			}
		}
		ViewName = "arsenalUI";

		// The category is applied only when both the arsenal controller and a weapon exist.
		if(UUI.instance.GetArsenalWeaponController() != null && weaponToShow != null)
		{
			UUI.instance.GetArsenalWeaponController().SetCurrentCattegory(weaponToShow.category);
		}
		UIMap.Show("arsenalUI");
	}
}
