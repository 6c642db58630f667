using System;
using UnityEngine;
using UnityHelpers;

/// <summary> Enemy hit helpers. </summary>
public class EnemyHitHelpers : MonoBehaviour {
	public static Camera playerCamera;
	public static PlayerWeapon playerWeapon;
	public static BloodDecals bloodDecals;
	public static GameObject coinPrefab;

	public static readonly int coinsForBoss = 10;

	private static ScoreManager _scoreManager;

	/// <summary>
	/// Looked up lazily because the ScoreManager instance may not exist when this class is first
	/// used.
	/// </summary>
	private static ScoreManager ScoreManager {
		get {
			if (_scoreManager == null) {
				_scoreManager = ScoreManager.Instance;
			}
			return _scoreManager;
		}
	}

	// Plays the enemy hit animation.
	public static void PlayHitAnim(Enemy enemy) {
		AnimationStateController anim = enemy.GetComponent<AnimationStateController>();
		if (anim == null) {
			// Some enemies have the controller on a child object
			anim = enemy.GetComponentInChildren<AnimationStateController>();
		}
		// Throws if neither the enemy nor its children hold an AnimationStateController.
		anim.Play(enemy.hit);
	}

	/// <summary>
	/// Returns 0 without a weapon, so every hit path does nothing useful until playerWeapon is
	/// assigned.
	/// </summary>
	public static float ComputeDamage(float damage, Enemy.BodyPart bodyPart) {
		if (playerWeapon == null) {
			DDebug.LogError("playerWeapon is null. ComputeDamage", LogTags.defaultTag);
			return 0;
		}
		if (bodyPart == Enemy.BodyPart.head) {
			return damage * playerWeapon.HeadshotDamageMultiplier;
		}
		if (bodyPart == Enemy.BodyPart.limb) {
			return damage * playerWeapon.LimbDamageMultiplier;
		}
		return damage;
	}

	// Body hit: computes the damage and applies the shared hit logic.
	public static void HitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition, bool barrel, float coinMultiplier = 1.0f) {
		HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.body), hitPosition, false, barrel, coinMultiplier);
	}

	// Limb hit: computes the damage with the limb multiplier and applies the shared hit logic.
	public static void LimbHitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition, bool barrel, float coinMultiplier = 1.0f) {
		HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.limb), hitPosition, false, barrel, coinMultiplier);
	}

	// Headshot: knocks off the helmet if the enemy wears one, otherwise
	// applies headshot damage
	public static void HeadshotHitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition) {
		GameObject helmet = enemy.helmetGO;
		// Without an active helmet the shot is a normal headshot; with one, the helmet absorbs it
		// and the enemy takes no damage.
		if (helmet == null || !helmet.activeSelf || !enemy.helmet) {
			HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.head), hitPosition, true, false);
			return;
		}
		if (playerWeapon == null) {
			DDebug.LogError("playerWeapon is null. HeadshotHitEnemyLogic", LogTags.defaultTag);
			return;
		}
		ScoreManager.HelmetshotHit();
		enemy.helmet = false;
		Transform previousParent = helmet.transform.parent;
		string previousTag = helmet.tag;
		// Detaching to the root lets the helmet fly free of the enemy's animated bones.
		helmet.transform.parent = helmet.transform.root;
		helmet.tag = "ShootedHelmet";
		var rigid = helmet.SafeComponent<Rigidbody>();
		rigid.mass = 0.1f;
		helmet.transform.position += Vector3.up * 0.25f;
		rigid.velocity = new Vector3(
			UnityEngine.Random.Range(-1.1f, 1.1f),
			UnityEngine.Random.Range(0.0f, 1.1f),
			UnityEngine.Random.Range(-1.1f, 1.1f)
		) * 5;
		// After one second the helmet is hidden and restored to its old parent and tag, so it can
		// be reused on that enemy.
		UnityHelpers.Delayed.Call(1f, delegate {
			helmet.SetActive(false);
			helmet.transform.parent = previousParent;
			helmet.tag = previousTag;
			Destroy(rigid);
		});
		playerWeapon.PlayMetalHitSound(null);
		PlayHitAnim(enemy);
	}

	/// <summary>
	/// The shared logic.
	/// </summary>
	/// <param name="enemy">    The enemy. </param>
	/// <param name="damage">   The damage. </param>
	/// <param name="headshot"> true if headshot. </param>
	/// <param name="barrel">   true if barrel. </param>
	private static void HitEnemySharedLogic(Enemy enemy,
		float damage, Vector3 hitPosition, bool headshot, bool barrel, float coinMultiplier = 1.0f)
	{
		if (playerWeapon == null) {
			DDebug.LogError("playerWeapon is null. HitEnemySharedLogic", LogTags.defaultTag);
			return;
		}
		if (headshot) {
			enemy.GetComponent<SimpleHitController>().GetCriticalHit(hitPosition);
		} else {
			enemy.GetComponent<SimpleHitController>().GetHit(hitPosition);
		}
		if (enemy.type == Enemy.Type.hostage) {
			ScoreManager.HostageHit(enemy);
		}
		else if (enemy.type == Enemy.Type.enemy) {
			if (headshot) {
				ScoreManager.HeadshotHit();
			}
			else {
				ScoreManager.EnemyNormalHit();
			}
		}
		// Damage is applied after the hit scoring, so the final blow counts both as a hit and as a
		// kill.
		if (MakeDamage(enemy, damage, headshot, barrel, coinMultiplier)) {
			// There is killer shot
			if (enemy.isOccupyingMeleeQueue) {
				foreach (int index in enemy.occupyingQueueIndices) {
					// A killed enemy frees the melee queue slots it held so other enemies can
					// advance.
					EnemyCommandQueueUp.IsQueueFree[index] = true;
				}
			}
			if (enemy.type == Enemy.Type.hostage) {
				ScoreManager.HostageKill(enemy);
				PlayerManager.instance.HostageKilled();
				Evt<string>.Dispatch("GameAnalytics.MissionProgress", "hostageKilled");
			} else if (enemy.type == Enemy.Type.ally) {
				PlayerManager.instance.HostageKilled(true);
				Evt<string>.Dispatch("GameAnalytics.MissionProgress", "allyKilled");
				Evt.Dispatch("allyKilled");
			} else {
				Evt<WeaponItem, bool>.Dispatch("EnemyKilled", playerWeapon.CurrentWeapon, headshot);
				if (headshot) {
					ScoreManager.EnemyHeadshotKill(enemy);
				} else {
					Evt.Dispatch("EnemyKillWithoutHeadshot");
					ScoreManager.EnemyNormalKill(enemy);
				}

				// Stop flashing on sniper of a killed enemy
				if (enemy.transform.GetComponentInChildren<SniperScopeFlashingController>() != null) {
					enemy.GetComponentInChildren<SniperScopeFlashingController>().StopFlashing();
				}
			}

			// Disable shadow
			enemy.shadowInstance.GetComponent<EnemyShadowDisabler>().Disable();

			if (enemy.boss) {
				ScoreManager.BossKill(enemy);
			}
			enemy.DeathSound();
			
			if (enemy.type == Enemy.Type.enemy) {
				if (headshot) {
					playerWeapon.PlayerHeadshotTauntSound();
				} else {
					playerWeapon.PlayerKillTauntSound();
				}
			}

			// Blood decals are cast only at the highest quality setting, from 0.8 units past the
			// hit along the view direction.
			if (QualityController.GetQuality() == QualityController.QualityLevel.pc) {
				Ray bloodRay = new Ray(hitPosition + playerCamera.transform.forward * 0.8f, playerCamera.transform.forward);
				RaycastHit bloodHit;
				if (Physics.Raycast(bloodRay, out bloodHit)) {
					var pos = bloodHit.point;
					if (bloodHit.distance < 10f && bloodHit.collider.tag != "Exploding Object") {
						bloodDecals.CreateBloodDecal(pos, bloodRay, bloodHit);
					}
				}
			}
		} else { // no kill just hit sound facts and hit animation
			enemy.BeingHitSound();
			PlayHitAnim(enemy);
		}
	}

	/// <summary>
	/// Makes a damage and checks the enemy's current health for negativity.
	/// </summary>
	/// <param name="enemy">        The enemy. </param>
	/// <param name="damageGiven">  The damage. </param>
	/// <param name="headshot">     true if headshot. </param>
	/// <param name="barrel">       true if barrel. </param>
	/// <returns>   true if we killed him, false if not or he was dead already. </returns>
	private static bool MakeDamage(Enemy enemy, float damageGiven, bool headshot, bool barrel, float coinMultiplier = 1.0f) {
		// Already-dead enemies return false, so further hits never repeat the kill logic.
		if (enemy.currentHp <= 0) {
			return false;
		}
		enemy.currentHp -= damageGiven;
		if (enemy.immortal) {
			// Immortal enemies are held at 1 HP or more, so they can never reach the kill branch.
			enemy.currentHp = Mathf.Max(enemy.currentHp, 1);
		}
		// futureHp only ever drops to meet currentHp here.
		if (enemy.futureHp > enemy.currentHp) {
			enemy.futureHp = enemy.currentHp;
		}
		if (enemy.boss && enemy.persistentBossHp) {
			Enemy.currentBossHp = enemy.currentHp;
		}
		Evt<WeaponItem, Enemy, bool, bool>.Dispatch("EnemyGotHit", playerWeapon.CurrentWeapon, enemy, headshot, barrel);
		if (enemy.currentHp <= 0) {
			// The current command is cleared and its actions aborted before the die command
			// starts, so it cannot override the death.
			enemy.currentCommand = null;
			UnityHelpers.ActionManager.AbortTarget(enemy.gameObject);
			enemy.currentCommand = ScriptableObject.CreateInstance<EnemyCommandDie>();
			enemy.currentCommand.isClone = true;
			enemy.currentCommand.StartCommand(enemy);
			enemy.alive = false;
			if (enemy.removeBodyAfterDeath) {
				// Bodies stay 3 to 5 seconds in survival or weapon trial missions, otherwise 1
				// second.
				float remDelay = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial ? UnityEngine.Random.Range(3f, 5f) : 1f;
				new UnityHelpers.Sequence(
					new UnityHelpers.DelayTime(remDelay),
					new UnityHelpers.Call(() => {
						// The enemy may already be destroyed when the delayed call fires.
						if (enemy != null)
							enemy.Remove();
					})
				).Start(enemy.gameObject);
				if (enemy.forceStopCurrentWave) {
					enemy.ForceStopCurrentWave();
				}
			}
			Evt<WeaponItem, Enemy, bool, bool>.Dispatch("TaskKillEvent", playerWeapon.CurrentWeapon, enemy, headshot, barrel);
			return true;
		}
		return false;
	}

	// Sometimes grenade hit trigger collider, instead of real collider
	// because of too fast movement. That's why we have to check colliders parents
	public static void GrenadeHit(GameObject collider) {
		Evt.Dispatch("GrenadeHit");
		if (playerWeapon == null) {
			DDebug.LogError("playerWeapon is null. GrenadeHit", LogTags.defaultTag);
			return;
		}
		ScoreManager.FlyingObjectHit();
		GrenadeExplosion explosion = collider.GetComponent<GrenadeExplosion>();
		// Walks up the parents until one holds a GrenadeExplosion or the root is passed.
		for (Transform colliderParent = collider.transform.parent; colliderParent != null && explosion == null;
		     explosion = colliderParent.gameObject.GetComponent<GrenadeExplosion>(), colliderParent = colliderParent.parent);
		if (explosion) {
			explosion.Cancel(); // cancel grenade blinking
			// Tweens are cancelled before the explosion starts so movement does not continue on
			// the exploding object.
			LeanTween.cancel(collider); // before execution
			LeanTween.cancel(explosion.gameObject);
			explosion.StartExplosion();
		} else {
			Destroy(collider);
		}
	}
}
