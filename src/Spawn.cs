/*
 * Describes one enemy entry of a wave and drives it from scheduling to spawning. Start, given its
 * wave, resolves a spawn-set entry into a concrete enemy prefab and schedules Perform after the
 * delay; Pause and Resume hold that timer. Perform spawns the enemy on its path only when the wave
 * reports the path empty, and otherwise hands itself back to the wave through QueueSpawn.
 * isSpawned marks the entry as finished and blocks a second spawn. DestroySelf despawns the live
 * enemy or aborts a pending timer.
 */
using UnityEngine;

using Galnovia;
using UnityHelpers;
using System;

[Serializable]
public sealed class Spawn
{
    #region Fields
    [SerializeField]
    private GameObject enemyPrefab;
    [SerializeField]
    public GameObject path;
    [SerializeField]
    public float spawnDelay;
    [SerializeField]
    public SpawnType spawnType;
    [SerializeField]
    public GameObject spawnSet;
    /// <summary>
    /// Set once the enemy is created and cleared by DestroySelf.
    /// </summary>
    public Enemy enemy;
    private bool _isSpawned;

    /// <summary>
    /// Timer handle from Delayed.Call. Pause, Resume and DestroySelf act on it and do nothing while
    /// it is null.
    /// </summary>
    private Sequence performSequence;
    private EnemyWave _wave;
    #endregion

    /// <summary>
    /// Static, so the lookup on "Player container" happens once and is shared by every Spawn.
    /// </summary>
    private static EnemySwapPrefabs swapPrefabs;
    private bool shieldReplacement;

    public bool isSpawned { get { return _isSpawned; } set { _isSpawned = value; } }

    public GameObject prefab 
    {
        get { return enemyPrefab; }
        set { enemyPrefab = value; }
    }

    #region Constructors
    /// <summary>
    /// Factory that returns an entry with no prefab, no path, zero delay and type None.
    /// </summary>
    public static Spawn InstantiateNew()
    {
        Spawn spawn = new Spawn();
        spawn.InitNew();
        return spawn;
    }

    private void InitNew()
    {
        enemyPrefab = null;
        spawnType = SpawnType.None;
        spawnDelay = 0f;
        path = null;
    }
    #endregion

    #region Methods
    public void Start(EnemyWave wave, float spawnTimeModifier)
    {
        _wave = wave;

        GameObject go = null;

        // Reads the SpawnSet component from prefab, not from the spawnSet field.
        if (spawnType == SpawnType.SpawnSet)
        {
            SpawnSet spawnSet = prefab.GetComponent<SpawnSet>();
            go = spawnSet.RandomObject();
            // An empty pick turns this entry into a finished no-op: type None schedules nothing,
            // and isSpawned keeps Perform from acting.
            if (go == null)
            {
                prefab = null;
                spawnType = SpawnType.None;

                isSpawned = true;
            }
            else if (go.GetComponent<Enemy>() != null)
            {
                if (swapPrefabs  == null) swapPrefabs = GameObject.Find("Player container").GetComponent<EnemySwapPrefabs>();

                // The chosen enemy replaces the spawn-set prefab, so this entry spawns that enemy
                // from now on.
                prefab = go;

                if (prefab)
                {
                    spawnType = SpawnType.Enemy;
                }
                else
                {
                    spawnType = SpawnType.None;
                    isSpawned = true;
                }
            }
            else
            {
                // Type None means no timer is scheduled below; isSpawned stays false here.
                prefab = null;
                spawnType = SpawnType.None;

                DDebug.LogError("Wrong type of object that has been returned by RandomObject()");
            }
        }

		// The delay is shortened by the modifier and clamped at zero. A delay of 3 with modifier 1
		// waits 2 seconds; with modifier 5 it spawns at once.
		float time = Mathf.Clamp(spawnDelay - spawnTimeModifier, 0, float.MaxValue);

        if (spawnType != SpawnType.None)
        {
            performSequence = Delayed.Call(time, Perform, prefab);
        }
    }
    public void Pause()
    {
        if (performSequence != null)
        {
            performSequence.pause = true;
        }
    }
    public void Resume()
    {
        if (performSequence != null)
        {
            performSequence.pause = false;
        }
    }
    public void DestroySelf()
    {
        // A spawned enemy is stopped and despawned. Before spawning, the timer is aborted and
        // isSpawned is set, so a late Perform returns early.
        if (spawnType == SpawnType.Enemy)
        {
            if (enemy != null)
            {
                // Cancels tweens on the enemy before it goes back through DespawnEnemy.
                LeanTween.cancel(enemy.gameObject);
                
                enemy.gameObject.DespawnEnemy();
                enemy = null;
            }
            else if (performSequence != null) 
            {
                performSequence.Abort();
                isSpawned = true;
            }
        }
        else 
        {
			DDebug.LogWarning("Is happening!");

			if (performSequence != null)
			{
				DDebug.LogWarning("Was leak");
				performSequence.Abort();
				isSpawned = true;
			}
        }
    }
    #endregion

    #region Event handlers
	public void Perform()
	{
		if (isSpawned)
		{
			DDebug.LogError("This SPAWN is spawned already. error");
			return;
		}

		// A missing prefab or a force-stopped wave drops the spawn silently, without marking it
		// spawned.
		if (!prefab || _wave.ForceStopped)
		{
			return;
		}

		switch (spawnType)
		{
		    case SpawnType.Enemy:
			    PerformEnemy();
			    break;
            default:
			    DDebug.LogWarning("Wrong Spawn type " + spawnType.ToString());
			    break;
		}
	}

	private void PerformEnemy()
	{
		if (_wave == null)
		{
			DDebug.LogWarning("_wave is NULL !");
			return;
		}

		if (path == null)
		{
			DDebug.LogWarning("path is NULL");
			return;
		}

        // A path the wave reports as taken sends this entry to the wave's queue instead of
        // spawning.
        if (_wave.IsPathEmpty(path.GetComponent<EnemyPath>()))
        {
            if (path != null && path.GetComponent<EnemyPath>().Points.Count > 0)
            {
                // Cached statically, so the "Dynamic" object is found or created once and parents
                // every spawned enemy.
                if (dynamicLayer == null) dynamicLayer = GameObject.Find("Dynamic");
                if (dynamicLayer == null) dynamicLayer = new GameObject("Dynamic");

                GameObject enemyObject = prefab.SpawnEnemy();
                enemyObject.transform.parent = dynamicLayer.transform;
                enemy = enemyObject.GetComponent<Enemy>();
                if ( shieldReplacement )
                {
                    enemy.shieldReplacement = true;
                }
                // path is assigned before Spawn(_wave) is called.
                enemy.path = path;
                enemy.Spawn(_wave);
                isSpawned = true;
                // Tells the wave which enemy now holds this path.
                _wave.SetEnemyForPath(path.GetComponent<EnemyPath>(), enemy);
                // An enemy spawned while the wave is paused is paused at once, so it does not move
                // while the rest are held.
                if (_wave.isPaused)
                {
                    DDebug.Log("PAUSE ENEMY DURING PAUSE");
                    enemy.Pause();
                }
            }
            else if (path == null)
            {
                DDebug.LogError("Spawn|PerformEnemy path is null!");
            }
            else
            {
                DDebug.LogError("Spawn|PerformEnemy Points.Count == 0 !");
            }
        }
        else
        {
            // isSpawned stays false, so a later Perform from the queue can still spawn this entry.
            _wave.QueueSpawn(this);
        }
	    return;
	}

    private static GameObject dynamicLayer = null; 
	#endregion
}
