/*
 * Resolves what a projectile hit from the struck object's tag and applies the matching effect:
 * enemy damage, projectile detonation, explosions, target-board scoring, or environment sounds,
 * decals and particles. Hit returns true only when the enemy, projectile, explosive or board
 * branch runs; environment hits return false. Sounds, decals and particles each have a switch, and
 * decals and particles also follow global bool events registered in Awake and dropped in
 * OnDestroy. The per-hit fields and pooled particle transforms serve as scratch state reused
 * across calls.
 */
using System;
using UnityEngine;

public class ProjectileHitResolver : MonoBehaviour, IProjectileHitResolver
{
	public struct Events
	{
		public const string EXPLODING_OBJECT_HIT = "PlayerWeapon.ExplodingObjectHit";
		public const string DECALS_ENABLED = "PlayerWeapon.DecalsEnabled";
		public const string PARTICLES_ENABLED = "PlayerWeapon.ParticlesEnabled";
	}

	[SerializeField]
	private AudioSource _ProjectileImpactAudioSource;

	private IHitSounds _playerSoundSet;

	private PlayerBulletDecals _bulletDecals;

	/// <summary>
	/// Rotating 90° about X makes a particle system's local up axis, not its forward axis, point
	/// along the look direction.
	/// </summary>
	private static readonly Quaternion x90 = Quaternion.Euler(90f, 0f, 0f);

	/// <summary>
	/// Time of the last accepted environment hit, used to throttle environment effects.
	/// </summary>
	private float _lastHitTime;

	private Vector3 _hitPosition;

	private string _hitObjectTag;

	private Vector3 _shotDistance;

	private EnemyPointer _pointer;

	private Enemy _enemy;

	private AudioClip _sound;

	private float _timeSinceLevelLoad;

	private Vector3 _particleRotation;

	private Transform _particle;

	private Transform _particleAround;

	private float _volume;

	private bool _decalsEnabled = true;

	private bool _particlesEnabled = true;

	private bool _soundsEnabled = true;

	public bool DecalsEnabled
	{
		get
		{
			return _decalsEnabled;
		}
		set
		{
			_decalsEnabled = value;
		}
	}

	public bool ParticlesEnabled
	{
		get
		{
			return _particlesEnabled;
		}
		set
		{
			_particlesEnabled = value;
		}
	}

	public bool SoundsEnabled
	{
		get
		{
			return _soundsEnabled;
		}
		set
		{
			_soundsEnabled = value;
		}
	}

	public void Awake()
	{
		// Decal creation needs a PlayerBulletDecals on this same object.
		_bulletDecals = base.gameObject.GetComponent<PlayerBulletDecals>();
		RegisterEvents();
	}

	public void OnDestroy()
	{
		// Unregistering here keeps the global events from calling into a destroyed resolver.
		UnregisterEvents();
	}

	public void SetSounds(IHitSounds sounds)
	{
		_playerSoundSet = sounds;
	}

	/// <summary>
	/// shooterID is only passed on to target boards; damage reaches enemies and boards.
	/// </summary>
	public bool Hit(GameObject hitObject, RaycastHit hitInfo, Ray projectilePath, float damage, string shooterID = "unknown", float environmentDamage = 0.5f)
	{
		if (hitObject == null)
		{
			return false;
		}

		_hitPosition = hitInfo.point;
		_hitObjectTag = hitObject.tag;
		// Vector from the shot origin to the hit; its length drives volume and the particle
		// distance cut-offs.
		_shotDistance = _hitPosition - projectilePath.origin;

		if (_hitObjectTag == "Enemy")
		{
			_pointer = hitObject.GetComponent<EnemyPointer>();
			// An enemy-tagged object without an EnemyPointer does nothing yet still counts as a
			// hit.
			if ((bool)_pointer)
			{
				_enemy = _pointer.enemyPointer;
				// Equals(null) also catches a destroyed Unity object behind a non-null reference;
				// dead or missing enemies are reported as no hit.
				if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
				{
					return false;
				}
				else
				{
					EnemyHitHelpers.HitEnemyLogic(_enemy, damage, _hitPosition, false, 1f);
				}
			}
		}
		else if (_hitObjectTag == "EnemyHead")
		{
			_pointer = hitObject.GetComponent<EnemyPointer>();
			if ((bool)_pointer)
			{
				_enemy = _pointer.enemyPointer;
				if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
				{
					return false;
				}
				else
				{
					EnemyHitHelpers.HeadshotHitEnemyLogic(_enemy, damage, _hitPosition);
				}
			}
		}
		else if (_hitObjectTag == "EnemyLimb")
		{
			_pointer = hitObject.GetComponent<EnemyPointer>();
			if ((bool)_pointer)
			{
				_enemy = _pointer.enemyPointer;
				if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
				{
					return false;
				}
				else
				{
					EnemyHitHelpers.LimbHitEnemyLogic(_enemy, damage, _hitPosition, false, 1f);
				}
			}
		}
		else if (_hitObjectTag == "Grenade" || _hitObjectTag == "RpgMissle")
		{
			Evt<GameObject>.Dispatch("PlayerWeapon.projectileDestroyed", hitObject);
			// Retagging keeps later hits on this projectile out of this branch, so this branch
			// detonates it once.
			hitObject.tag = "AlreadyShot";
			EnemyHitHelpers.GrenadeHit(hitObject);
		}
		else if (_hitObjectTag == "Exploding Object")
		{
			if (SoundsEnabled)
			{
				PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
			}
			// Exploding objects play the metal sound and start the first ObjectExplosion found on
			// the object or its children, if any.
			ObjectExplosion explosion = hitObject.GetComponentInChildren<ObjectExplosion>();
			if ((bool)explosion)
			{
				explosion.StartExplosion();
			}
		}
		else if (_hitObjectTag == "TargetMetalBoard")
		{
			if (_soundsEnabled)
			{
				PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
			}

			if (ParticlesEnabled)
			{
				// Sparks fly along the shot vector reflected off the surface normal.
				_particleRotation = Vector3.Reflect(_shotDistance, hitInfo.normal);
				TriggerMetalSparksAroundParticles(_hitPosition, _particleRotation);
				TriggerWoodenSmokeParticles(_hitPosition);
			}

			// The struck object must carry an AbstractTargetBoard, such as a TargetBoardHitProxy,
			// or this call throws.
			AbstractTargetBoard targetBoard = hitObject.GetComponent<AbstractTargetBoard>();

			targetBoard.MakeHit(damage, projectilePath, hitInfo.collider, _hitPosition, shooterID);
		}
		else if (_hitObjectTag == "TargetWoodenBoard")
		{
			if (SoundsEnabled)
			{
				PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
			}

			if (ParticlesEnabled)
			{
				_particleRotation = Vector3.Reflect(_shotDistance, hitInfo.normal);
				TriggerWoodenSmokeParticles(_hitPosition);
			}

			AbstractTargetBoard targetBoard = hitObject.GetComponent<AbstractTargetBoard>();

			targetBoard.MakeHit(damage, projectilePath, hitInfo.collider, _hitPosition, shooterID);
		}
		else
		{
			// Environment hits are throttled. environmentDamage must lie in (0, 1], and 1 disables
			// throttling. Otherwise a hit within 0.16 × environmentDamage seconds of the last
			// accepted one is dropped, for example 0.08 s for the default 0.5.
			if (environmentDamage > 0f && environmentDamage <= 1f)
			{
				_timeSinceLevelLoad = Time.timeSinceLevelLoad;
				if (environmentDamage != 1f)
				{
					if (_timeSinceLevelLoad - _lastHitTime < 0.16f * environmentDamage)
					{
						return false;
					}
				}
				_lastHitTime = _timeSinceLevelLoad;
			}
			else
			{
				// Out-of-range values, including 0, suppress all environment effects.
				return false;
			}
			// Untagged surfaces get generic decals with metal sound and metal particles.
			if (string.IsNullOrEmpty(_hitObjectTag) || _hitObjectTag == "Untagged")
			{
				if (SoundsEnabled)
				{
					PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
				}

				if (DecalsEnabled)
				{
					_bulletDecals.CreateGenericBullet(_hitPosition, projectilePath, hitInfo);
				}

				if (ParticlesEnabled)
				{
					MetalHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
				}
			}
			else if (_hitObjectTag == "Metal" || _hitObjectTag == "MetalNoDecals")
			{
				if (SoundsEnabled)
				{
					PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
				}

				// MetalNoDecals shares the metal sound and sparks but skips decals.
				if (_hitObjectTag != "MetalNoDecals" && DecalsEnabled)
				{
					_bulletDecals.CreateMetalBullet(_hitPosition, projectilePath, hitInfo);
				}

				if (ParticlesEnabled)
				{
					MetalHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
				}
			}
			else if (_hitObjectTag == "Wood")
			{
				if (SoundsEnabled)
				{
					PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
				}

				if (DecalsEnabled)
				{
					_bulletDecals.CreateWoodenBullet(_hitPosition, projectilePath, hitInfo);
				}

				if (ParticlesEnabled)
				{
					WoodenHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
				}
			}
			else if (_hitObjectTag == "WoodNoDecals")
			{
				if (SoundsEnabled)
				{
					PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
				}

				if (ParticlesEnabled)
				{
					WoodenHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
				}
			}
			else if (_hitObjectTag == "Object")
			{
				if (SoundsEnabled)
				{
					PlayObjectSound(GetHitVolume(_shotDistance.magnitude));
				}

				if (DecalsEnabled)
				{
					_bulletDecals.CreateGenericBullet(_hitPosition, projectilePath, hitInfo);
				}
			}
			else if (_hitObjectTag == "Concrete")
			{
				if (SoundsEnabled)
				{
					PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
				}

				if (DecalsEnabled)
				{
					_bulletDecals.CreateConcreteBullet(_hitPosition, projectilePath, hitInfo);
				}
			}
			// Tags not matched above still update the throttle time but produce no effects.
			return false;
		}
		return true;
	}

	private void MetalHitParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal)
	{
		// Metal particles appear only within 15 units of the shot origin. Random.Range(0, 9)
		// yields 0–8, so plain sparks play 5 times in 9 and sparks-around 4 times in 9.
		if (shotDistance.magnitude < 15f)
		{
			_particleRotation = Vector3.Reflect(shotDistance, normal);
			if (UnityEngine.Random.Range(0, 9) < 5)
			{
				TriggerMetalSparksParticles(hitPosition, _particleRotation);
			}
			else
			{
				TriggerMetalSparksAroundParticles(hitPosition, _particleRotation);
			}
		}
	}

	private void TriggerMetalSparksParticles(Vector3 hitPosition, Vector3 particleRotation)
	{
		// The pooled transform is placed before Play so the burst starts at the hit point.
		_particle = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetMetalSparksParticles();
		_particle.position = hitPosition;
		_particle.rotation = Quaternion.LookRotation(particleRotation) * x90;
		UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualMetalSparksParticleSystem().Play();
	}

	private void TriggerMetalSparksAroundParticles(Vector3 hitPosition, Vector3 particleRotation)
	{
		_particleAround = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetMetalSparksAroundParticles();
		_particleAround.position = hitPosition;
		_particleAround.rotation = Quaternion.LookRotation(particleRotation) * x90;
		UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualMetalSparksAroundParticleSystem().Play();
	}

	private void WoodenHitParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal)
	{
		// Wood particles need the hit within 10 units; the same 5-in-9 draw picks smoke over
		// wooden sparks.
		if (shotDistance.magnitude < 10f)
		{
			if (UnityEngine.Random.Range(0, 9) < 5)
			{
				TriggerWoodenSmokeParticles(hitPosition);
			}
			else
			{
				TriggerWoodenSparksParticles(hitPosition, shotDistance, normal);
			}
		}
	}

	private void TriggerWoodenSmokeParticles(Vector3 hitPosition)
	{
		_particle = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetWhiteSmokeParticles();
		_particle.position = hitPosition;
		UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualWhiteSmokeParticleSystem().Play();
	}

	private void TriggerWoodenSparksParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal)
	{
		_particleAround = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetWoodenSparksParticles();
		_particleAround.position = hitPosition;
		_particleAround.rotation = Quaternion.LookRotation(Vector3.Reflect(shotDistance, normal)) * x90;
		UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualWoodenSparkParticleSystem().Play();
	}

	private float GetHitVolume(float distance)
	{
		// Volume falls linearly with distance and has a floor of 0.1. At 3 units it is 0.9, at 18
		// it is 0.45, and at 33 or more it is 0.1; anything closer than 3 exceeds 0.9.
		_volume = (1f - (distance - 3f) / 30f) * 0.9f;
		if (_volume <= 0.1f)
		{
			_volume = 0.1f;
		}
		return _volume;
	}

	private void PlayMetalSound(float volume)
	{
		// Nothing plays without a sound set from SetSounds, or when the set returns no clip.
		if (_playerSoundSet != null)
		{
			_sound = _playerSoundSet.GetMetalSound();
			if ((bool)_sound)
			{
				_ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
			}
		}
	}

	private void PlayWoodSound(float volume)
	{
		if (_playerSoundSet != null)
		{
			_sound = _playerSoundSet.GetWoodSound();
			if ((bool)_sound)
			{
				_ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
			}
		}
	}

	private void PlayObjectSound(float volume)
	{
		if (_playerSoundSet != null)
		{
			_sound = _playerSoundSet.GetObjectSound();
			if ((bool)_sound)
			{
				_ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
			}
		}
	}

	private void EnableParticles(bool value)
	{
		ParticlesEnabled = value;
	}

	private void EnableDecals(bool value)
	{
		DecalsEnabled = value;
	}

	private void RegisterEvents()
	{
		// These events let other code toggle decals and particles on every resolver; sounds have
		// no such event.
		Evt<bool>.Register("PlayerWeapon.DecalsEnabled", EnableDecals);
		Evt<bool>.Register("PlayerWeapon.ParticlesEnabled", EnableParticles);
	}

	private void UnregisterEvents()
	{
		Evt<bool>.Unregister("PlayerWeapon.DecalsEnabled", EnableDecals);
		Evt<bool>.Unregister("PlayerWeapon.ParticlesEnabled", EnableParticles);
	}
}
