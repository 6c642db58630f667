/*
 * Map button that opens the arsenal on the weapon chosen by upgradePistol. When blink is on, it
 * plays a sprite blink first and continues when the blink finishes.
 */
using System;
using Galnovia.AnimEngine;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityHelpers;

public class UIWeaponUpgradeMapButton : UIMapButton
{
    public bool upgradePistol;

    public bool blink = true;

    public override void OnClick()
    {
        if (blink)
        {
            UISpriteBlink blinkEffect = gameObject.SafeComponent<UISpriteBlink>();
            // Navigation is deferred to the blink's finish callback, so the base click only runs
            // after the animation ends.
            blinkEffect.OnFinished = () =>
            {
                GoToUpgrade();
            };
            blinkEffect.SetAnimationParams(gameObject, 0f, 0);
            blinkEffect.Play();
        }
        else
        {
            GoToUpgrade();
        }
    }

    /// <summary>
    /// The arsenal category, the item to show and the animation flag are all set before
    /// base.OnClick, so they are in place when the base map-button click handling runs.
    /// </summary>
    private void GoToUpgrade()
    {
        GearItem.GearItemCategory cat = upgradePistol
            ? EquipmentManager.Instance.GetPrimaryWeapon().category
            : EquipmentManager.Instance.GetSecondaryWeapon().category;
        EquipmentManager.Instance.itemToShow = upgradePistol
           ? EquipmentManager.Instance.GetPrimaryWeapon()
           : EquipmentManager.Instance.GetSecondaryWeapon(); ;
        UUI.instance.GetArsenalWeaponController().SetCurrentCattegory(cat);
        UUI.instance.GetArsenalWeaponController().IsWeaponAnimatingAllow = false;
        base.OnClick();
    }
}
