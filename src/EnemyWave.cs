/*
 * Runs one wave of spawns as a ScriptableObject. Init filters the serialized spawn list against a
 * randomized enemy cap, and Start then schedules StartAllSpawns behind a DelayTime step, which
 * starts each spawn with a staggered value. currentEnemies tracks occupancy as one enemy per
 * EnemyPath. Spawns waiting for a free path sit in the global queue or in per-path lists; the
 * UpdateQueue overloads perform them, and RemoveEnemyFromPath frees a slot and drains the global
 * queue. A counted pause flag pauses or resumes the enemies and spawns only on the first Pause and
 * on the matching last Resume.
 */
using System;
using Action = System.Action;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

[Serializable]
public class EnemyWave : ScriptableObject {
	/// <summary>
	/// Count kept by AddGrenade and RemoveGrenade; IsWaveDone reports false while it is above zero.
	/// </summary>
	int existingGrenades;
	/// <summary>
	/// At most one enemy per EnemyPath. Its Count is what IsPathEmpty compares with the unit limit.
	/// </summary>
	Dictionary<EnemyPath, Enemy> currentEnemies;
	/// <summary>
	/// Per-path lists of waiting spawns, drained one at a time from the front by
	/// UpdateQueue(EnemyPath).
	/// </summary>
	Dictionary<EnemyPath, List<Spawn>> queuedSpawns;
	public List<EnemyPath> pathsOrder;
	[SerializeField] public float waveDuration = 60.0f;
	[SerializeField] public int maxUnitsLimit = 4;
	int pause = 0;
	[SerializeField] public float delayTime;
	[SerializeField] public List<Spawn> spawns;
	[SerializeField] public bool canBeTriggered;

	/// <summary>
	/// Global waiting list, drained in order by UpdateQueue() and separate from queuedSpawns.
	/// </summary>
	List<Spawn> queue = new List<Spawn>();

	public bool ForceStopped { set; get; }

	public void Start()
	{
		// Init must come first: it builds the dictionaries and filters the spawns before any spawn
		// starts.
		Init();
		new Sequence(
			new DelayTime(delayTime),
			new Call(StartAllSpawns)
		).Start();
	}
	public void Destroy()
	{
		if (pathsOrder != null)
		{
			pathsOrder.Clear();
		}
		GameObject.Destroy(this);
	}
	public bool IsWaveDone()
	{
		if (ForceStopped)
			return true;

		if (existingGrenades > 0)
			return false;
		
		foreach(Spawn spawn in spawns) {
			// Only Enemy and SpawnSet spawns matter. A spawn is pending until it is spawned, and
			// still active while its enemy is a living Enemy.Type.enemy.
			if (spawn.spawnType == SpawnType.Enemy || spawn.spawnType == SpawnType.SpawnSet)
			{
					if (!spawn.isSpawned || (spawn.enemy != null && spawn.enemy.type == Enemy.Type.enemy && spawn.enemy.alive))
						return false;
			}
		}

		return true;
	}

	public bool IsEnemyLastInWave(Enemy enemy)
	{
		foreach(Spawn spawn in spawns) {
			// Unlike CheckEnemyIsLastFromWave, this checks every spawn type. An enemy that belongs
			// to no spawn yields true once all the others are finished.
			if ((!spawn.isSpawned || (spawn.enemy!=null&&spawn.enemy.type == Enemy.Type.enemy&& spawn.enemy.alive)) && spawn.enemy!=enemy)
				return false;
		}

		return true;
	}

	public bool CheckEnemyIsLastFromWave(Enemy enemy)
	{
		// Stays false unless the enemy belongs to one of the Enemy spawns, so an unknown enemy is
		// never reported as last.
		bool hasEnemy = false;

	    foreach (Spawn spawn in spawns)
		{
			if (spawn.spawnType == SpawnType.Enemy)
			{
				if (!spawn.isSpawned)
					return false;

				if (spawn.enemy != null)
				{
						if (spawn.enemy == enemy)
						{
							hasEnemy = true;
						}

						if (spawn.enemy.type == Enemy.Type.enemy && spawn.enemy.alive && spawn.enemy != enemy)
						{
							return false;
						}

				}
			}
		}

		return hasEnemy;
	}

	public void AddGrenade() {
		existingGrenades++;
	}

	public void RemoveGrenade() {
		existingGrenades--;
	}

	void StartAllSpawns() {
		// Spawn i gets modifier * i as its second argument, so with a modifier of 0.5 the first
		// spawn gets 0 and the third gets 1.0.
		float modifier = PlayerManager.instance.SpawnTimeModifier;

		int i = 0;
		foreach(Spawn spawn in spawns) {
			spawn.Start(this, modifier * i);
			i++;
		}
	}

	public void RemoveAllLivingSpawns() {
		foreach(Spawn spawn in spawns) {
			spawn.DestroySelf();
		}
	}

	public void InitWithEditor() {

		if (spawns == null) {
			spawns = new List<Spawn>();
		}

		currentEnemies = new Dictionary<EnemyPath, Enemy>();
		queuedSpawns = new Dictionary<EnemyPath, List<Spawn>>();
		pathsOrder = new List<EnemyPath>();
	}

	#region Init
	public void Init()
	{ 
		if(spawns == null) {
			spawns = new List<Spawn>();
		}

		currentEnemies = new Dictionary<EnemyPath, Enemy>();
		queuedSpawns = new Dictionary<EnemyPath, List<Spawn>>();
		pathsOrder = new List<EnemyPath>();

        float max_units_limit = 1000.0f;

        // A global challenge balance takes precedence over the player's balance when present; both
        // lookups fall back to 1000.
        if (ChallengeBalance.instance.balanceGlobal != null)
        {
            max_units_limit = ChallengeBalance.instance.balanceGlobal.Get("maxUnitsLimit", 1000f);
        }
        else
        {
            max_units_limit = PlayerManager.instance.balance.Get("maxUnitsLimit", 1000f);
        }

		int minValue = Mathf.FloorToInt(max_units_limit);

		int addition = 0;
		
		// The fractional part is the chance of one extra unit: a limit of 4.3 gives 4, or 5 with
		// 30% probability.
		if ((UnityEngine.Random.Range(0.0f, 1.0f)) <= (max_units_limit - Mathf.Floor(max_units_limit)))
		{
			addition = 1;
		}

		int computedMaxUnitsLimit = minValue + addition;
		
		// Listeners of EnemyWaveInit may invoke this callback during Dispatch to lift the cap. It
		// writes the captured local, so it only affects this wave if it is invoked before the loop
		// below runs.
		Action InjectUnlimitedMaxUnitsLimit = () => { computedMaxUnitsLimit = int.MaxValue; };
		Evt<Action>.Dispatch("EnemyWaveInit", InjectUnlimitedMaxUnitsLimit);

		int enemiesCount = 0;
		List<Spawn> newSpawns = new List<Spawn>();
		foreach( Spawn spawn in spawns)
		{
			if (spawn.path == null)
			{
				continue;
			}

			var isSpawnEnemy = CheckSpawnEnemy(spawn);

			// Enemy spawns beyond the cap are dropped, while non-enemy spawns are kept whatever
			// the count. With a cap of 2 and spawns E, E, N, E, only the last E is dropped.
			if (isSpawnEnemy && enemiesCount >= computedMaxUnitsLimit)
			{
				continue;
			}

			// Registers an empty list for every kept path, so UpdateQueue(EnemyPath) can index
			// queuedSpawns for it.
			EnemyPath enemyPath = spawn.path.GetComponent<EnemyPath>();
			if( !queuedSpawns.ContainsKey( enemyPath ) ) {
				queuedSpawns.Add(enemyPath, new List<Spawn>());
			}
			
			if (isSpawnEnemy)
			{
				enemiesCount++;	
			}
			
			newSpawns.Add(spawn);
		}
		
		this.spawns = newSpawns;
	}

	bool CheckSpawnEnemy(Spawn spawn)
	{
		switch (spawn.spawnType)
		{
			case SpawnType.Enemy:
				return true;
			case SpawnType.SpawnSet:
				return CheckSpawnSetContainsEnemy(spawn.prefab.GetComponent<SpawnSet>());
			case SpawnType.None:
				return false;
			default:
				return false;
        }
	}

	bool CheckSpawnSetContainsEnemy(SpawnSet spawnSet)
	{
		// Only the first object is inspected, following nested SpawnSets down through their first
		// entries. An empty set counts as no enemy.
		if (spawnSet.Objects.Count <= 0)
		{
			return false;
		}

		GameObject prefab = spawnSet.Objects[0];
		Enemy enemy = prefab.GetComponent<Enemy>();
		
		if (enemy != null)
		{
			return true;
		}

		SpawnSet set = prefab.GetComponent<SpawnSet>();
		
		if (set != null)
		{
			return CheckSpawnSetContainsEnemy(set);
		}
		
		return false;
	}
	#endregion

	#region Curent level spawns
	public void AddSpawn(Spawn spawn)
	{
		if(spawn != null) {
			if(!spawns.Contains(spawn)) {
				spawns.Add(spawn);
			}
		}
	}

	public void RemoveSpawn(Spawn spawn)
	{
		if(spawn != null) {
			if(spawns.Contains(spawn)) {
				spawns.Remove(spawn);
			}
		}
	}
	#endregion

	#region Spawns

	public bool IsPathEmpty( EnemyPath path )
	{
		// Survival and weapon trial missions raise the limit with the kill count. With
		// maxUnitsLimit 4 and an increase of 2, a free path is accepted while fewer than 6 enemies
		// are active.
		if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			int limitIncrease = ChallengeBalance.instance.currentMission.EnemiesBalance.GetPathLimitIncrease(ScoreManager.Instance.KillCount);
			int maxUnitLimit = maxUnitsLimit + limitIncrease;
			return (!currentEnemies.ContainsKey(path) && currentEnemies.Count < maxUnitLimit);
		}
		else
		{
			return (!currentEnemies.ContainsKey(path) && currentEnemies.Count < maxUnitsLimit);
		}
	}

	public void SetEnemyForPath( EnemyPath path, Enemy enemy )
	{
		// Dictionary.Add throws if the path already holds an enemy, so callers check IsPathEmpty
		// first.
		currentEnemies.Add(path, enemy);
	}

	public void RemoveEnemyFromPath( EnemyPath path )
	{
		if (path == null)
		{
			DDebug.LogError("path is null");
		}
		// Resume only reaches enemies still in currentEnemies, so an enemy removed while paused is
		// resumed here before it drops out. The indexer throws if the path holds no enemy.
		if (pause > 0)
		{
			DDebug.LogError("AVOID TO REMOVE ENEMY WHEN IT IS PAUSED");
			currentEnemies[path].Resume();
		}

		currentEnemies.Remove(path);
		// The freed slot may let a spawn waiting in the global queue be performed.
		UpdateQueue();
	}

	public void QueueSpawn( Spawn spawn ) {
		queue.Add(spawn);
	}

	public void QueueSpawnForPath( EnemyPath path, Spawn spawn )
	{
		if( !queuedSpawns.ContainsKey( path ) ) {
			List<Spawn> newEmptyQueue = new List<Spawn>();
			queuedSpawns.Add( path, newEmptyQueue );
		}

		// Appended once per queued spawn, so a path can appear several times;
		// UpdateQueue(EnemyPath) only checks that this list is not empty.
		pathsOrder.Add(path);
	
		List<Spawn> pathQueue = queuedSpawns[ path ];

		pathQueue.Add( spawn );
	}

	public void ForceStop()
	{
		queuedSpawns.Clear();
		pathsOrder.Clear();
		foreach (var spawn in spawns)
		{
			// Together with ForceStopped, this makes IsWaveDone report true.
			spawn.isSpawned = true;
		}

		ForceStopped = true;
	}

	public void UpdateQueue() {
		int i = 0;
		bool shouldStartNextSpawn = false;

		// Performs the first queued spawn whose path is free. The removal happens after the
		// foreach, because a List cannot change while it is being enumerated.
		foreach( Spawn sp in queue ) {
			Spawn spawn = sp;

			if( IsPathEmpty( spawn.path.GetComponent<EnemyPath>() ) ) {
				spawn.Perform();
				shouldStartNextSpawn = true;
				break;
			}
			
			i++;
		}

		if(shouldStartNextSpawn) {
			queue.RemoveAt(i);
			// Rescans after each success so several free slots can be filled. With a queue of [A
			// on an occupied path, B on a free one], B is performed, index 1 is removed, and the
			// rescan tries A again. The recursion ends when no queued spawn fits.
			UpdateQueue();
		}
	}

	public void UpdateQueue(EnemyPath path) {
		if( IsPathEmpty(path) && pathsOrder.Count > 0 ) {
			EnemyPath enemyPath = path;

			// Throws KeyNotFoundException for a path that neither Init nor QueueSpawnForPath
			// registered.
			List<Spawn> pathQueue = queuedSpawns[enemyPath];
			
			if(pathQueue != null && pathQueue.Count > 0) {
				Spawn spawn = pathQueue[0];
				pathQueue.RemoveAt(0);
				
				spawn.Perform();
			}
		}
	}
	#endregion

	#region Wave Pause/Resume
	
	/// <summary>
	/// Delegates queried pause state to the paused/resumed action counter. The value
	/// semantics are chanded to mean: asertted when at least one spawner/enemy is paused.
	/// </summary>
	/// <value><c>true</c> if is paused; otherwise, <c>false</c>.</value>
	public bool isPaused
	{
		get { return (pause > 0); }
	}

	/// <summary>
	/// Sigals the wave that something should be paused. This
	/// method ma be called multiple times with unmatched <see cref="E:Resume"/>.
	/// Only the last <c>Resume</c> call will trigger enemies releasing spell.
	/// Counted spell effect is required to include cases of interleaved NFC and PFaR
	/// effects for almost the same period of time.
	/// </summary>
	public void Pause()
	{
		pause++;
		// Only the step from 0 to 1 pauses anything; later calls just count.
		if (pause == 1) {
			if (currentEnemies != null)
			{
				foreach (var item in currentEnemies)
				{
					Enemy enemy = item.Value;
				
					if (enemy != null) {
						enemy.Pause();
					}
				}
			}

			foreach (var spawn in this.spawns) {
				spawn.Pause();
			}
		}
	}

	/// <summary>
	/// Sigals the wave that it may be released from spell effect. If there
	/// are other factors still requiring spell effect the wave will remain in the spell.
	/// </summary>
	public void Resume()
	{
		pause--;
		// Only the call that brings the count back to 0 releases the wave. After Pause, Pause,
		// Resume the count is 1 and everything stays paused.
		if (pause == 0) {
			if (currentEnemies != null && currentEnemies.Count > 0)
			{
				// Enumerates a snapshot, so a change to currentEnemies made while enemies resume
				// cannot break the foreach.
				Dictionary<EnemyPath, Enemy> dictionary = new Dictionary<EnemyPath, Enemy>(currentEnemies);

				foreach (var item in dictionary)
				{
					Enemy enemy = item.Value;

					if (enemy != null)
					{
						enemy.Resume();
					}
				}
			}

			foreach (var spawn in this.spawns) {
				spawn.Resume();
			}
		}
	}

	#endregion
	
}
