/*
 * Displays a kills-so-far over enemies-spawned counter for challenge missions whose main task is a
 * TaskCollectEvent on ChallengeFinished, excluding shooting range missions; any other mission
 * deactivates the object. Both numbers arrive through Evt events subscribed in Awake and released
 * in OnDestroy.
 */
using UnityEngine;

public class KillAllTaskProgress : MonoBehaviour
{
	public UILabel counter;

	private int _maxKills;
	private int _killCount;

	/// <summary>
	/// Records whether Awake subscribed, so OnDestroy only unregisters handlers that were actually
	/// added.
	/// </summary>
	private bool _registered;

	private void Awake() {
		ChallengeMission currentMission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
		TaskCollectEvent taskKill = currentMission.MainTask as TaskCollectEvent;
		if (taskKill != null && taskKill.eventName == "ChallengeFinished" && currentMission.missionType != ChallengeMission.Type.shootingRange) {
			_registered = true;
			Evt<int>.Register("EnemiesPool.EnemiesPrespawned", OnEnemiesSpawned);
			Evt<WeaponItem, Enemy, bool, bool>.Register("TaskKillEvent", OnEnemyKilled);
		}
		else {
			gameObject.SetActive(false);
		}
	}

	private void OnDestroy() {
		if (_registered) {
			Evt<int>.Unregister("EnemiesPool.EnemiesPrespawned", OnEnemiesSpawned);
			Evt<WeaponItem, Enemy, bool, bool>.Unregister("TaskKillEvent", OnEnemyKilled);
		}
	}

	private void OnEnemyKilled(WeaponItem currentWeapon, Enemy enemy, bool headshot, bool barrel) {
		// Kills of any other Enemy.Type leave the count and label unchanged.
		if (enemy.type == Enemy.Type.enemy) {
			_killCount++;
			UpdateLabel();
		}
	}

	private void OnEnemiesSpawned(int count) {
		_maxKills = count;
		UpdateLabel();
	}

	private void UpdateLabel() {
		counter.text = _killCount + "/" + _maxKills;
	}

}
