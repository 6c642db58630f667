/*
 * Contracts for shooting. An emitter sends a projectile along a ray, returning a GameObject and
 * outputting the destination. A hit resolver applies damage for a raycast hit. A virtual shooter
 * takes a shot with a set weapon. Others cover hit sounds, PvP scores, shot notification, UI
 * selection and special weapon lifecycle.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IHitSounds
{
    AudioClip GetMetalSound();
    AudioClip GetWoodSound();
    AudioClip GetObjectSound();
}

public interface IProjectileEmitter
{
    /// <summary>
    /// environmentDamage defaults to 0.5 when omitted, whereas the resolver's Hit has no default
    /// and must receive it explicitly.
    /// </summary>
    GameObject Emit(Transform projectile, Ray projectilePath, float projectileDamage, out Vector3 projectileDestination, float environmentDamage = 0.5f);
    void SetProjectileSpeed(float speed);
    void SetSounds(PlayerSoundSet sounds);
    void SetOwnerID(string ownerID);
    bool DecalsEnabled { get; set; }
    bool ParticlesEnabled { get; set; }
    bool SoundsEnabled { get; set; }
}

public interface IProjectileHitResolver
{
    bool Hit(GameObject hitObject, RaycastHit hitInfo, Ray projectilePath, float damage, string shooterID, float environmentDamage);
    void SetSounds(IHitSounds sounds);
    bool DecalsEnabled { get; set; }
    bool ParticlesEnabled { get; set; }
    bool SoundsEnabled { get; set; }
}

public interface IPvPScore
{
    void SetScore(Dictionary<string, float> scores);
}

public interface IShootingNotifier
{
    void NotifyShotFired(Ray shot);
}

public interface IUISelectable<T> where T : MonoBehaviour
{
    bool selected { get; set; }
}

/// <summary>
/// Shots fire along a Ray, and the point they reach is returned through the out parameter,
/// mirroring the emitter's Emit.
/// </summary>
public interface IVirtualShooter
{
    GameObject TakeAShot(Ray projectilePath, out Vector3 destinationPoint);
    void SetWeapon(WeaponItem weapon);
    void SetCustomDamage(float damage);
    void SetOwnerID(string ownerID);
}

public interface SpecialWeaponController
{
    void SetItem(WeaponItem value, WeaponSoundsSet sounds);
    void OnShootingStart();
    void OnShoot();
    void OnShootingStop();
    void OnWeaponHide();
    void OnWeaponShow();
    void OnReload();
    bool CanShoot { get; }
}
