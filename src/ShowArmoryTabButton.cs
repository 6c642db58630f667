/*
 * Chooses an item in EquipmentManager.itemToShow and opens the UI map node that item reports. Most
 * helpers show that node only when it is not empty. ShowFirstSniperRifleWithPower always opens
 * "arsenalUI" with the sniper category. SwitchSceneAndShowFirstItemWithPower stores the node as
 * UIMap.defaultView and then loads another scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShowArmoryTabButton : MonoBehaviour
{
	private void OnClick()
	{
		EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetSecondaryWeapon();
		
		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.Show(mapNode);
	}

	public static void ShowSniperTab(int requiredTotalPower)
	{
		var snipers = EquipmentManager.Instance.GetAllSnipers();
		// Picks the weakest sniper that meets the power, or else the strongest one: with powers
		// 10, 20 and 30, a requirement of 15 gives 20 and a requirement of 40 gives 30.
		EquipmentManager.Instance.itemToShow = snipers.Where(x => x.weaponBasePower >= requiredTotalPower).OrderBy(x => x.weaponBasePower).FirstOrDefault()
			?? snipers.OrderByDescending(x => x.weaponBasePower).FirstOrDefault();
		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.Show(mapNode);
	}

	public static void ShowItem(GearItem item)
	{
		EquipmentManager.Instance.itemToShow = item;
		var mapNode = item.GetUIMapNode();
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.Show(mapNode);
	}

	public static void ShowFirstItemWithPower(int totalPower)
	{
		EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetFirstNotUnlockedWeaponWithTotalPower(totalPower);

		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();
		
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.Show(mapNode);
	}

	public static void ShowFirstSniperRifleWithPower(int totalPower)
	{
		// Tries three lookups in order, each only when the previous one returned null.
		EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetFirstUnlockedSniperRifleWithTotalPower(totalPower);

		if (EquipmentManager.Instance.itemToShow == null)
		{
			EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetWeakestLockedSniperRifleWithTotalPower(totalPower);
		}

		if (EquipmentManager.Instance.itemToShow == null)
		{
			EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetWeakestLockedSniperRifleWithMaxTotalPower(totalPower);
		}

		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();

		// The category is set only when an arsenal weapon controller exists.
		if (UUI.instance.GetArsenalWeaponController() != null)
			UUI.instance.GetArsenalWeaponController().SetCurrentCattegory(GearItem.GearItemCategory.SNIPER_RIFLE);

		UIMap.Show("arsenalUI");
	}

	public static void ShowWeaponForSpecOpsWithTier(int tier)
	{
		EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetWeaponForSpecOpsWithTier(tier);

		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.Show(mapNode);
	}

	public static void SwitchSceneAndShowFirstItemWithPower(int totalPower, string sceneName)
	{
		EquipmentManager.Instance.itemToShow = EquipmentManager.Instance.GetFirstNotUnlockedWeaponWithTotalPower(totalPower);
		var mapNode = EquipmentManager.Instance.itemToShow.GetUIMapNode();
		
		if (!string.IsNullOrEmpty(mapNode))
			UIMap.defaultView = mapNode;

		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
	}
}
