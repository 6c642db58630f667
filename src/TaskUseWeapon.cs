/*
 * Counts weapon switches reported by "PlayerWeapon.WeaponSwitch" toward the target.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskUseWeapon : TaskWithAmount
{
    #region data declarations
    [SerializeField]
    public WeaponItem weapon;
    #endregion //data declarations

    #region Abstract implementation
    protected override void RegisterTaskEvent()
    {
        Evt<string>.Register("PlayerWeapon.WeaponSwitch", HandleWeaponSwitch);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt<string>.Unregister("PlayerWeapon.WeaponSwitch", HandleWeaponSwitch);
    }
    #endregion

    private void HandleWeaponSwitch(string data)
    {
        // The payload is compared with the weapon's itemKey; with no weapon set, any switch
        // counts.
        if (weapon == null || data == weapon.itemKey)
        {
            HandleTaskEvent();
        }
    }
}
