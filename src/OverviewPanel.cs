/*
 * Shows the equipped secondary weapon at the top and the primary at the bottom. For each, it fills
 * in the name, current and maximum power, an upgrade-affordable indicator and a skin icon. The
 * switch button swaps the items in the "weapon" and "pistol" slots and then refreshes. The panel
 * also refreshes each time it is enabled.
 */
using UnityHelpers;
using UnityEngine;

public class OverviewPanel : MonoBehaviour
{
    /// <summary>
    /// Maximum texture size passed to the loader for skin icons.
    /// </summary>
    private const int maxIconWidth = 512;
    private const int maxIconHeight = 330;

    private WeaponItem bottomWeapon;

    private WeaponItem topWeapon;

    public UILabelExt bottomName;

    public UILabelExt bottomTotalPowerValue;

    public UILabelExt bottomMaxPowerValue;

    public UILabelExt topName;

    public UILabelExt topTotalPowerValue;

    public UILabelExt topMaxPowerValue;

    public UITexture bottomIcon;

    public UITexture topIcon;

    public GameObject topUpgradeIcon;

    public GameObject bottomUpgradeIcon;

    public UIButtonDelegate switchButton;

    void Awake()
    {
        switchButton.onClickHandler = () =>
        {
            SwitchWeapons();
            Refresh();
        };
    }

    void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Reads both items before writing either, so the swap is not affected by the first
    /// EquipItemToSlot call.
    /// </summary>
    private void SwitchWeapons()
    {
        var primaryItem = PersistentDataAccessors.GetEquippedItemInSlot("weapon");
        var secondaryItem = PersistentDataAccessors.GetEquippedItemInSlot("pistol");

        PersistentDataAccessors.EquipItemToSlot("weapon", secondaryItem);
        PersistentDataAccessors.EquipItemToSlot("pistol", primaryItem);
    }

    public void Refresh()
    {
        // Either slot may be empty, so both weapons are checked before use.
        topWeapon
                = EquipmentManager.Instance.GetSecondaryWeapon();
        bottomWeapon
            = EquipmentManager.Instance.GetPrimaryWeapon();

        // When a slot is empty its labels and upgrade icon keep their previous values.
        if (topWeapon != null)
        {
            topTotalPowerValue.text = topWeapon.WeaponPower.ToString();
            topMaxPowerValue.text = "/" + topWeapon.MaxWeaponPower.ToString();
            topName.text = topWeapon.LocalizedName;
            topUpgradeIcon.SetActive(EquipmentManager.Instance.HasMoneyForWeaponUpgrade(topWeapon));
        }

        if (bottomWeapon != null)
        {
            bottomTotalPowerValue.text = bottomWeapon.WeaponPower.ToString();
            bottomMaxPowerValue.text = "/" + bottomWeapon.MaxWeaponPower.ToString();
            bottomName.text = bottomWeapon.LocalizedName;
            bottomUpgradeIcon.SetActive(EquipmentManager.Instance.HasMoneyForWeaponUpgrade(bottomWeapon));
        }

        // Uses the equipped skin and falls back to the weapon's first available skin when none is
        // stored. If no skin key matches, the icon is left as it was.
        string skinKey = topWeapon != null ? PersistentDataAccessors.GetEquippedSkin(topWeapon.itemKey) : null;
        if (string.IsNullOrEmpty(skinKey) && topWeapon != null && topWeapon.availableSkins.Length > 0)
        {
            skinKey = topWeapon.availableSkins[0].uniqueKey;
        }

        if (!string.IsNullOrEmpty(skinKey))
        {
            foreach (var skin in topWeapon.availableSkins)
            {
                if (skin.uniqueKey == skinKey)
                {
                    string iconTextureName = skin.iconTextureName;
                    if (!string.IsNullOrEmpty(iconTextureName))
                    {
                        // The icon is hidden first and faded in by the loader's TweenAlphaOnLoaded
                        // callback once the texture arrives.
                        topIcon.alpha = 0;
                        TextureLoader.ActiveInstance.SetTexture(
                            topIcon, iconTextureName, maxIconWidth, maxIconHeight, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
                    }
                    break;
                }
            }
        }

        // Same skin lookup and icon load for the primary weapon, without the null-guarded key
        // lookup used for the top slot.
        if (bottomWeapon)
        {
            skinKey = PersistentDataAccessors.GetEquippedSkin(bottomWeapon.itemKey);
            if (string.IsNullOrEmpty(skinKey) && bottomWeapon.availableSkins.Length > 0)
            {
                skinKey = bottomWeapon.availableSkins[0].uniqueKey;
            }

            if (!string.IsNullOrEmpty(skinKey))
            {
                foreach (var skin in bottomWeapon.availableSkins)
                {
                    if (skin.uniqueKey == skinKey)
                    {
                        string iconTextureName = skin.iconTextureName;
                        if (!string.IsNullOrEmpty(iconTextureName))
                        {
                            bottomIcon.alpha = 0;
                            TextureLoader.ActiveInstance.SetTexture(
                                bottomIcon, iconTextureName, maxIconWidth, maxIconHeight, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
                        }
                        break;
                    }
                }
            }
        }
    }
}
