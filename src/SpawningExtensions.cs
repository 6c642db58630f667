/*
 * Pools enemy instances per prefab in EnemiesPool. Spawning reuses the last pooled instance or
 * instantiates a new one, then activates it, records its prefab and applies a uniform scale.
 * Despawning only deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public static class SpawningExtensions
{
	public static GameObject SpawnEnemy(this GameObject prefab)
	{
		if (!MonoSingleton<EnemiesPool>.instance.prespawnedEnemies.ContainsKey(prefab))
		{
			MonoSingleton<EnemiesPool>.instance.prespawnedEnemies.Add(prefab, new List<GameObject>());
		}
		List<GameObject> list = MonoSingleton<EnemiesPool>.instance.prespawnedEnemies[prefab];
		GameObject gameObject = null;
		if (list.Count > 0)
		{
			// Taking from the end makes the pool last in, first out and avoids shifting the list.
			gameObject = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		else
		{
			gameObject = Object.Instantiate<GameObject>(prefab);
		}
		gameObject.SetActive(true);
		Enemy component = gameObject.GetComponent<Enemy>();
		component.prefabReference = prefab;
		// The prefab must carry an Enemy component. A prefabScale of 1.5 gives a scale of (1.5,
		// 1.5, 1.5).
		component.transform.localScale = new Vector3(component.prefabScale, component.prefabScale, component.prefabScale);
		return gameObject;
	}

	public static void DespawnEnemy(this GameObject spawn)
	{
		spawn.SetActive(false);
	}
}
