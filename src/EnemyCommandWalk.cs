/*
 * Moves the enemy's target toward the next waypoint at walking speed and plays the walk animation.
 * StartCommand finds the animation controller and sets the state and playback speed. FixedUpdate
 * steps the position each physics tick until the point is reached. SetIsDone then returns the
 * animation to idle.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandWalk : EnemyCommand
{
	protected AnimationStateController animController;
	protected float targetVelocity;
	protected float targetOriginalVelocity;
	protected string targetMovingState;
	private Enemy enemy;
	
	public static string CommandName()
	{
		return "Walk";
	}

	public override void Destroy ()
	{
		animController = null;
		base.Destroy ();
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}
	
	public override void StartCommand(Enemy enemy)
	{
		StartCommand(enemy, null);
	}

	public void StartCommand(Enemy enemy, Action action)
	{
		base.StartCommand(enemy);
		this.enemy = enemy;
		animController = enemy.gameObject.GetComponent<AnimationStateController>();
		if(animController == null)
		{
			animController = enemy.gameObject.GetComponentInChildren<AnimationStateController>();
		}
		// Speeds are read only while targetOriginalVelocity is still about zero, so speeds set
		// beforehand are kept.
		if(targetOriginalVelocity <= 0.001f)
		{
			targetOriginalVelocity = target.velocityWalk;
			targetVelocity = target.VelocityWalk;
			targetMovingState = "walk";
		}
		WayPoint next = enemy.GetNextPoint();
		if(next != null)
		{
			animController.stateMoving = targetMovingState;
			// Plays the animation at a speed ratio: a VelocityWalk of 3 against a velocityWalk of
			// 2 gives 1.5x.
			animController.SetCurrentSpeed(targetVelocity / targetOriginalVelocity);
		}
		else
		{
			// With no next point, the command ends at once and the walk animation is never
			// started.
			SetIsDone();
		}
	}

	public override void FixedUpdate ()
	{
		if(enemy.GetNextPoint() != null)
		{
			target.transform.position = Vector3.MoveTowards(target.transform.position, enemy.GetNextPoint().Position, targetVelocity * Time.deltaTime);
			// A squared distance below 0.01 means the target is within 0.1 units of the point.
			if((target.transform.position - enemy.GetNextPoint().Position).sqrMagnitude < 0.01f)
			{
				SetIsDone();
			}
		}
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		WayPoint current = enemy.GetCurrentPoint(pointOffset);
		WayPoint next = enemy.GetCurrentPoint(1 + pointOffset);
		if(current != null && next != null)
		{
			// For example, points 6 apart at a VelocityWalk of 2 give 3 seconds. If either point
			// is missing, the previous estimate is returned.
			estimatedDuration = (next.Position - current.Position).magnitude / enemy.VelocityWalk;
		}
		return estimatedDuration;
	}

	protected virtual void SetIsDone()
	{
		isDone = true;
		if(animController)
		{
			animController.stateMoving = "idle";
		}
	}

}
