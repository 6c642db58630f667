/*
 * Walks the target to the next waypoint while playing a named custom action animation instead of
 * the plain walk. StartCommand sets the moving state to "specialAction" and the action to
 * customWalkActionStateName. FixedUpdate moves the target at walkVelocity. The animation speed
 * ratio still comes from the target's walk speeds, and EstimateDuration divides by
 * enemy.VelocityWalk, so all three speeds can differ.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandWalkWithCustomAnimation : EnemyCommand
{
	public string customWalkActionStateName;
	
	public float walkVelocity = 1.0f;

	protected AnimationStateController animController;
	protected float targetVelocity;
	protected float targetOriginalVelocity;
	private Enemy enemy;
	
	public static string CommandName()
	{
		return "WalkWithCustomAnimation";
	}

	public override void Destroy ()
	{
		animController = null;
		base.Destroy ();
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWalkWithCustomAnimation).clone = true;
		(other as EnemyCommandWalkWithCustomAnimation).customWalkActionStateName = this.customWalkActionStateName;
		(other as EnemyCommandWalkWithCustomAnimation).walkVelocity = this.walkVelocity;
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
		// The cached speeds only drive the animation playback ratio here, not the movement.
		if(targetOriginalVelocity <= 0.001f)
		{
			targetOriginalVelocity = target.velocityWalk;
			targetVelocity = target.VelocityWalk;
		}
		WayPoint next = enemy.GetNextPoint();
		if(next != null)
		{
			animController.stateMoving = "specialAction";
			animController.stateAction = customWalkActionStateName;
			animController.SetCurrentSpeed(targetVelocity / targetOriginalVelocity);
		}
		else
		{
			// With no next point, the command finishes immediately and the custom action is never
			// set.
			SetIsDone();
		}
	}

	public override void FixedUpdate ()
	{
		if(enemy.GetNextPoint() != null)
		{
			// Uses walkVelocity, not targetVelocity, so the configured speed sets how fast the
			// target actually travels.
			target.transform.position = Vector3.MoveTowards(target.transform.position, enemy.GetNextPoint().Position, walkVelocity * Time.deltaTime);
			// Finishes once the target is within 0.1 units, since the squared distance is below
			// 0.01.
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
			// The estimate uses enemy.VelocityWalk rather than walkVelocity. For example, 4 units
			// at a VelocityWalk of 2 estimates 2 seconds, even if walkVelocity is 1.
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
			// The action name is cleared to a single space as the moving state goes back to idle.
			animController.stateAction = " ";
		}
	}

}
