/*
 * Holds per-weapon scene references: the sound set, bullet origins and muzzle effects for normal
 * and zoomed view, and a special-weapon controller.
 */
using UnityEngine;

public class WeaponObject : GearObject
{
    public WeaponSoundsSet sounds;

    public GameObject bulletSource;
    public GameObject bulletSourceZoom;
    public GameObject muzzleFX;
    public GameObject muzzleFXZoom;
    public SpecialWeaponController specialWeaponsController;
}
