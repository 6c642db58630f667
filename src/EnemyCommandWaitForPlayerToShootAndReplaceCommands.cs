/*
 * Makes an enemy react to a player shot that lands near it, then swap some of its commands for
 * others. StartCommand subscribes OnPlayerShoot to "PlayerWeapon.ShotFired" and finishes at once,
 * so the enemy moves on while the listener stays active. A qualifying hit unsubscribes the
 * listener and, after delay, runs Execute. Execute rewrites the enemy's command list and waypoint
 * path, then restarts the path with instantCommand. The registered flag records whether the
 * listener is subscribed, so OnDisable only unsubscribes when needed.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;

[System.Serializable]
public class EnemyCommandWaitForPlayerToShootAndReplaceCommands : EnemyCommand
{
	public float delay = 1.0f;
	public float maxDistance = 10;
	public List<EnemyCommandCustom> toReplace;
	public List<EnemyCommandCustom> replacement;
	public EnemyCommandCustom instantCommand;
	/// <summary>
	/// Stored by StartCommand and read later by OnPlayerShoot and by Execute after the delay.
	/// </summary>
	private Enemy enemy = null;
	private bool registered = false;

	public override bool cloneable
	{
		get
		{
			return true;
		}
	}

	public static string CommandName()
	{
		return "EnemyCommandWaitForPlayerToShootAndReplaceCommands";
	}
	
	/// <summary>
	/// The lists are assigned by reference, so the clone shares the same toReplace and replacement
	/// lists as this command.
	/// </summary>
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).clone = true;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).delay = this.delay;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).maxDistance = this.maxDistance;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).toReplace = this.toReplace;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).replacement = this.replacement;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).instantCommand = this.instantCommand;
		return other;
	}
	
	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);
		this.enemy = enemy;
		registered = true;
		EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Register("PlayerWeapon.ShotFired", OnPlayerShoot);
		// Marking the command done right away keeps it from blocking the enemy's queue while it
		// waits for a shot.
		isDone = true;
	}
	
	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		estimatedDuration = delay;
		return delay;
	}
	
	public override void FixedUpdate()
	{
	}

	void OnPlayerShoot(Ray ray, Vector3 destinationPoint, GameObject hitObject)
    {
    	// A shot that hits nothing is ignored, and the listener stays subscribed.
    	if(hitObject != null)
    	{
			if(enemy != null && enemy.alive)
			{
				// The test is strict: with maxDistance 10, a hit 9.9 away triggers and one exactly
				// 10 away does not.
				if(Vector3.Distance(enemy.transform.position, destinationPoint) < maxDistance)
				{
					// Unsubscribing in the same step means only the first close hit schedules
					// Execute.
					new Sequence(new DelayTime(delay), new Call(Execute)).Start(null);
					EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
					registered = false;
				}
			}
			else
			{
				// If the enemy is gone or dead, the listener is dropped so it stops firing.
				registered = false;
				EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
			}
		}
	}

	void Execute()
	{
		//we copy the path as it was
		List<WayPoint> oldPath = new List<WayPoint>(enemy.enemyPath._points.Count);
		foreach(WayPoint p in enemy.enemyPath._points)
		{
			WayPoint copy = p.Copy();
			oldPath.Add(copy);
		}

		//modify the path and all the commands that needs to be replaced
		for(int i = 0 ; i < toReplace.Count; i++)
		{
			for(int j = 0; j < enemy.commands.Count; j++)
			{
				// Commands are matched by name, and toReplace[i] pairs with replacement[i] by
				// index, so replacement needs at least as many entries as toReplace.
				if(enemy.commands[j].name == toReplace[i].name)
				{
					enemy.commands[j] = replacement[i];
				}
			}

			for(int j = 0; j < oldPath.Count; j++)
			{
				// Waypoint commands are matched by reference, not by name.
				if(oldPath[j].command == toReplace[i])
				{
					oldPath[j].command = replacement[i];
				}
			}
		}
		//we will use this modified path
		enemy.enemyPath._points = oldPath;
		
		//we ignore the current command, so that it will reset the path and continue depending on the direction
		if(enemy.currentCommand != null)
		{
			// If there is no current command, this is skipped, but the new commands and path stay
			// in place.
			enemy.currentCommand.isDone = true;
			enemy.ResetPath(instantCommand);
		}
	}

	void OnDisable()
	{
		if(registered)
		{
			EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
		}
	}
}
