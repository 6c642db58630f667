/*
 * Moves the enemy through the walk base class, but at roll speed with the run animation. The
 * posture is crouching while moving and switches to crouch once the move ends. The velocities and
 * moving state must be set before the base start uses them.
 */
using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command used for rolling and crouching.
[System.Serializable]
public class EnemyCommandRollToCrouch : EnemyCommandWalk
{
    /// \return "Roll To Crouch" as the Command's name
    public static string CommandName()
    {
        return "Roll To Crouch";
    }

    public override void StartCommand(Enemy enemy)
    {
        targetOriginalVelocity = enemy.velocityRoll;
        targetVelocity = enemy.VelocityRoll;
        targetMovingState = "run";

        base.StartCommand(enemy);

        animController.statePosture = "crouching";
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint a = enemy.GetCurrentPoint(pointOffset), b = enemy.GetCurrentPoint(1 + pointOffset);

        if (a != null && b != null)
        {
            // Divides the distance to the next point by the roll speed, so 6 units at 3 per second
            // gives 2 seconds. Without both points, the previous estimate is kept.
            this.estimatedDuration = (b.Position - a.Position).magnitude / enemy.VelocityRoll;
        }

        return this.estimatedDuration;
    }

    protected override void SetIsDone()
    {
        base.SetIsDone();

        animController.statePosture = "crouch";
    }
}
