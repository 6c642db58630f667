/*
 * Simulates a thrown grenade. Throw hands the object to physics and starts a fuse, and Update
 * counts the fuse down while the game is not paused. Explode plays effects, damages living enemies
 * within a radius and destroys the grenade. Kills are predicted before damage is applied, so
 * listeners hear about them first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class HandGrenade : MonoBehaviour {
	public Vector3 angularVelocity;
	public float throwVelocity;
	public float yVelocityBoost;
	public float explosionDelay;
	public float explosionRadius;
	public float damageMultiplier;
	public LayerMask enemyLayers;
	public MeshRenderer mesh;
	public ParticleEmitter glow;
	public ParticleEmitter sparks;
	public ParticleSystem smoke;
	public AudioSource audioSource;
	private Rigidbody body;
	private bool thrown;
	private float explosionCountdown;

	void Awake () {
		body = GetComponent<Rigidbody>();
		thrown = false;
		explosionCountdown = 0;
	}
	
	public void Update () {
		if(!thrown) { return; }
		if(MonoSingleton<PlayerManager>.instance.paused) { return; }
		explosionCountdown -= Time.deltaTime;
		if(explosionCountdown < 0)
		{
			Explode();
		}
	}

	public void Throw (Vector3 direction) {
		Vector3 totalVelocity = direction * throwVelocity;
		// The boost is added after scaling, so it does not depend on throwVelocity. Example:
		// direction (0,0,1), velocity 10 and boost 3 give (0,3,10).
		totalVelocity.y += yVelocityBoost;
		body.isKinematic = false;
		body.velocity = totalVelocity;
		body.angularVelocity = angularVelocity;
		thrown = true;
		explosionCountdown = explosionDelay;
	}

	public void Explode () {
		List<Enemy> listOfHitEnemies = new List<Enemy>();
		List<Enemy> enemyKills = new List<Enemy>();
		// Damage scales with the mission's recommended weapon power; for example, 200 × 0.5 = 100.
		float damage = MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * damageMultiplier;
		
		enabled = false;
		
		// The effects are detached so they keep playing after the grenade object is destroyed.
		glow.transform.parent = audioSource.transform.parent = smoke.transform.parent = sparks.transform.parent = null;
		glow.gameObject.SetActive(true);
		sparks.gameObject.SetActive(true);
		smoke.gameObject.SetActive(true);
		glow.emit = true;
		sparks.emit = true;
		smoke.Play();
		audioSource.Play();
		Handheld.Vibrate();
		Transform players = null;
		players = GameObject.Find("Dynamic").transform;
		
		foreach(Transform player in players) {
			Enemy enemy = player.GetComponent<Enemy>();
			if(!player.gameObject.activeSelf) { continue; }
			if(enemy == null) { continue; }
			// Squared distances avoid a square root: a radius of 5 hits anything under 25 in
			// sqrMagnitude.
			if((player.position - transform.position).sqrMagnitude < (explosionRadius * explosionRadius) && enemy != null && enemy.alive){
				listOfHitEnemies.Add(enemy);
				// An enemy counts as a kill when the damage would bring its HP to zero or below,
				// for example 80 HP against 100 damage.
				if(enemy.currentHp - damage <= 0){
					enemyKills.Add(enemy);
				}
			}
		}

		Evt<List<Enemy>, float, Transform>.Dispatch("HandGrenade.Explode", enemyKills, damage, this.transform);
		
		foreach(Enemy enemy in listOfHitEnemies){
			EnemyHitHelpers.HitEnemyLogic(enemy, damage, enemy.transform.position + Vector3.up, false, 1);
		}
		
		Evt<Vector3>.Dispatch("HandGrenadeExploded", transform.position);

		Destroy(this.gameObject);
	}
}
