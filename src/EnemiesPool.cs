/*
 * Pre-spawns inactive enemy instances for one level by walking its player points from a start
 * index and counting the prefabs each wave spawns, with spawn sets expanded into their objects.
 * Counts gather in a per-wave dictionary and are merged into a running total whenever a wave ends.
 * They are flushed once more after the loop. Each prefab then gets that many disabled copies,
 * capped at MAX_INSTANCES_COUNT, stored in prespawnedEnemies. Counts of non-hostage enemies split
 * into intro and later, and the later count is dispatched as SPAWNED_EVENT. OnDestroy destroys
 * every stored copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemiesPool : UnityHelpers.MonoSingleton<EnemiesPool> 
{
	/// <summary>
	/// Upper bound on copies per prefab, however many spawns were counted.
	/// </summary>
	public const int MAX_INSTANCES_COUNT = 25;
	public const string SPAWNED_EVENT = "EnemiesPool.EnemiesPrespawned";

	public bool prespawnFinished = false;
	/// <summary>
	/// Non-hostage enemies counted before the first checkpoint whose name contains "Skip"; reset on
	/// each PrespawnEnemies call.
	/// </summary>
	public int introEnemies = 0;
	/// <summary>
	/// Each prefab maps to its disabled copies. Entries are added with Add, so a prefab already
	/// present makes a later pre-spawn throw.
	/// </summary>
	public Dictionary<GameObject, List<GameObject>> prespawnedEnemies = new Dictionary<GameObject, List<GameObject>>(); 

	public void PrespawnEnemies(List<GameObject> levels, int firstLevelIndex, int firstPlayerPointIndex)
	{
		var prefabsCount = new Dictionary<GameObject, int>();
		var playerPoints = levels[firstLevelIndex].GetComponent<PlayerPath>().PlayerPoints;
		var wavePrefabsCount = new Dictionary<GameObject, int>();
		var isIntro = true;

		introEnemies = 0;

		var enemies = 0;

		int index = 0;
		foreach (var playerPoint in playerPoints)
		{
			// Points before firstPlayerPointIndex are counted in the index but contribute nothing.
			if (index < firstPlayerPointIndex)
			{
				index++;
				continue;
			}

			index++;

			// Once this turns false it stays false, so this point and all later ones no longer
			// count as intro.
			if (playerPoint.checkpointName.Contains("Skip"))
			{
				isIntro = false;
			}

			if (playerPoint.enemyWave != null)
			{
				foreach (var spawn in playerPoint.enemyWave.spawns)
				{
					if (spawn.spawnType == SpawnType.Enemy)
					{
						// Hostages still get a copy counted here; only the enemy totals below
						// leave them out.
						if (wavePrefabsCount.ContainsKey(spawn.prefab.gameObject))
						{
							wavePrefabsCount[spawn.prefab.gameObject]++;

							if (!IsHostage(spawn.prefab.gameObject))
							{
								enemies++;
							}

							if (isIntro && !IsHostage(spawn.prefab.gameObject))
							{
								introEnemies++;
							}
						}
						else
						{
							wavePrefabsCount.Add(spawn.prefab.gameObject, 1);

							if (!IsHostage(spawn.prefab.gameObject))
							{
								enemies++;
							}

							if (isIntro && !IsHostage(spawn.prefab.gameObject))
							{
								introEnemies++;
							}
						}
					}
					else if (spawn.spawnType == SpawnType.SpawnSet)
					{
						// A spawn set counts one instance of each of its objects as a separate
						// spawn.
						foreach (var setObject in spawn.prefab.GetComponent<SpawnSet>().Objects)
						{
							if (wavePrefabsCount.ContainsKey(setObject))
							{
								wavePrefabsCount[setObject]++;

								if (!IsHostage(setObject))
								{
									enemies++;
								}

								if (isIntro && !IsHostage(setObject))
								{
									introEnemies++;
								}
							}
							else
							{
								wavePrefabsCount.Add(setObject, 1);

								if (!IsHostage(setObject))
								{
									enemies++;
								}

								if (isIntro && !IsHostage(setObject))
								{
									introEnemies++;
								}
							}
						}
					}
				}

				// A point that doesn't move on ends the wave, so its accumulated counts join the
				// total.
				if (!playerPoint.moveToNextPoint)
				{
					AddPrefabs(prefabsCount, wavePrefabsCount);
				}
			}
			else if (playerPoint.waitForPreviousWave)
			{
				AddPrefabs(prefabsCount, wavePrefabsCount);
			}

			if (playerPoint.checkpointName == "finish")
			{
				break;
			}
		}

		// Flushes counts from waves still pending when the loop ends at "finish" or runs out of
		// points.
		AddPrefabs(prefabsCount, wavePrefabsCount);
		PrespawnPrefabs(prefabsCount);

		// Example: 10 non-hostage enemies with 3 before the "Skip" checkpoint dispatches 7.
		Evt<int>.Dispatch(SPAWNED_EVENT, enemies - introEnemies);
	}

	private bool IsHostage(GameObject prefab)
	{
		Enemy enemy = prefab.GetComponent<Enemy>();

		// A prefab without an Enemy component counts as a normal enemy, not a hostage.
		return enemy != null && enemy.type != Enemy.Type.enemy;
	}

	void AddPrefabs(Dictionary<GameObject, int> prefabsCount, Dictionary<GameObject, int> wavePrefabsCount)
	{
		foreach (var pair in wavePrefabsCount)
		{
			if (prefabsCount.ContainsKey(pair.Key))
			{
				prefabsCount[pair.Key] = prefabsCount[pair.Key] + pair.Value;
			}
			else
			{
				prefabsCount.Add(pair.Key, pair.Value);
			}
		}

		// Cleared so the next wave's counts start from zero and aren't merged twice.
		wavePrefabsCount.Clear();
	}

	void PrespawnPrefabs(Dictionary<GameObject, int> prefabsCount)
	{
		foreach (var pair in prefabsCount)
		{
			var instances = new List<GameObject>();

			int count = pair.Value;
			// Example: 40 counted spawns of one prefab give 25 copies.
			count = Mathf.Min(count, MAX_INSTANCES_COUNT);

			for (var i = 0; i < count; i++)
			{
				var instance = Instantiate(pair.Key);
				instance.SetActive(false);

				instances.Add(instance);
			}

			prespawnedEnemies.Add(pair.Key, instances);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		foreach(var kv in prespawnedEnemies)
		{
			foreach(var gameObject in kv.Value)
			{
				Destroy(gameObject);
			}
		}

		prespawnedEnemies.Clear();
	}
}
