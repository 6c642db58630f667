/*
 * In survival or weapon-trial missions, spawns a coin emitter prefab, moved by offset, where an
 * enemy is killed by a hit; in other missions, or when no mission is set, the object destroys
 * itself at start.
 */
using UnityEngine;

public class SurvivalCoinEmitter : MonoBehaviour {

	public GameObject coinEmitterPrefab;
	public Vector3 offset;

	void Start () {
		if (ChallengeBalance.instance.currentMission != null && ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial) {
			EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Register("EnemyGotHit", OnEnemyKilled);
		}else{
			Destroy(this.gameObject);
		}
	}

	void OnDestroy() {
		// This repeats Start's mission check to decide whether a listener was registered, so only
		// one that was registered is removed.
		if (ChallengeBalance.instance.currentMission != null) {
			if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial){

				EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Unregister("EnemyGotHit", OnEnemyKilled);
			}
		}
	}

	/// <summary>
	/// Runs on every hit; a coin emitter spawns only at the hit that kills an enemy.
	/// </summary>
	void OnEnemyKilled(WeaponItem weapon, Enemy enemy, bool headshot, bool barrel){
		// Only Enemy.Type.enemy counts, and the hp check picks out the hit that left the enemy at
		// zero or below.
		if (enemy.type == Enemy.Type.enemy && enemy.currentHp <= 0) {
				Instantiate (coinEmitterPrefab, enemy.transform.position + offset, Quaternion.identity);
		}
	}
}
