/*
 * Fills the slot's Icon object with a store preview of the given weapon, shown with its equipped
 * skin.
 */
using UnityEngine;

public class WeaponSlotButton : MonoBehaviour
{
    [SerializeField]
    GameObject Icon;
	[SerializeField]
	UIWidget IconWrapper;

    public void SetIcon(WeaponItem weapon)
    {
        WeaponSkin skinItem = PersistentDataAccessors.GetEquippedSkinItem(weapon);
        GunPrefabLoaderToMenuScript.instance.CreateWeaponContainerHere(Icon, weapon, 1, WeaponPreviewType.STORE, skinItem, 13);
    }
}
