/*
 * Fires replayed shots from a pooled bullet through this object's projectile emitter. Damage comes
 * from the weapon's power measured against the current mission's recommended power.
 */
using UnityEngine;
using UnityHelpers;

public class VirtualShooter : MonoBehaviour, IVirtualShooter
{
	private WeaponItem _currWeapon;

	private IProjectileEmitter _projectileEmitter;

	private float _cachedDamage = -1f;

	private float _customDamage = -1f;

	private string _ownerID = "Unknown";

	public float CurrentDamage
	{
		get
		{
			// Custom damage wins if it is positive, then the cached value. Once cached, damage is
			// recomputed only after a weapon is set.
			if (_customDamage > 0f)
			{
				return _customDamage;
			}
			// A computed damage of 0, such as with a zero multiplier, is not cached and is
			// recomputed on each read.
			if (_cachedDamage > 0f)
			{
				return _cachedDamage;
			}
			if (_currWeapon == null)
			{
				return 0f;
			}

			// Below the recommended power, damage is recommended × 0.7^shortfall × multiplier,
			// with the shortfall capped at 5 and a shortfall of 1 counted as 2. With recommended
			// 10, power 7 gives 10 × 0.343 = 3.43 × multiplier, and power 9 gives 4.9 ×
			// multiplier.
			if (_currWeapon.WeaponPower < UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower)
			{
				float shortfall = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower - (float)_currWeapon.WeaponPower;
				if (shortfall > 5f)
				{
					shortfall = 5f;
				}
				if (shortfall == 1f)
				{
					shortfall++;
				}
				return _cachedDamage = (float)UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * Mathf.Pow(0.7f, shortfall) * DamageMultiplayer;
			}
			if (_currWeapon.WeaponPower == UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower)
			{
				return _cachedDamage = (float)UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * DamageMultiplayer;
			}
			// Above the recommended power, damage is twice the recommended value, and the weapon's
			// damage multiplier is not applied.
			return _cachedDamage = (float)UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * 2;
		}
	}

	public float DamageMultiplayer
	{
		get
		{
			if (_currWeapon == null)
			{
				return 0f;
			}

			return _currWeapon.damage;
		}
	}

	public void Awake()
	{
		_projectileEmitter = GetComponent<IProjectileEmitter>();
	}

	public GameObject TakeAShot(Ray projectilePath, out Vector3 destinationPoint)
	{
		Transform playerBullet = UnityHelpers.MonoSingleton<BulletsPool>.instance.GetPlayerBullet();
		playerBullet.position = projectilePath.origin;
		return _projectileEmitter.Emit(playerBullet.transform, projectilePath, CurrentDamage, out destinationPoint);
	}

	public void SetWeapon(WeaponItem weapon)
	{
		_currWeapon = weapon;
		_cachedDamage = -1f;
	}

	public void SetCustomDamage(float damage)
	{
		_customDamage = damage;
	}

	public void SetOwnerID(string id)
	{
		_ownerID = id;
		// The ID is also handed to the emitter, so Awake must have run first.
		_projectileEmitter.SetOwnerID(id);
	}
}
