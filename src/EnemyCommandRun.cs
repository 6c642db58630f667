/*
 * Moves the enemy along its path through the walk base class, using run speed and the run
 * animation. These values are set before the base start reads them.
 */
using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command used to set an enemy into run
[System.Serializable]
public class EnemyCommandRun : EnemyCommandWalk
{
    /// \return "Run" as the Command's name
    public static string CommandName()
    {
        return "Run";
    }

    public override void StartCommand(Enemy enemy)
    {
        targetOriginalVelocity = enemy.velocityRun;
        targetVelocity = enemy.VelocityRun;
        targetMovingState = "run";

        base.StartCommand(enemy);
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint a = enemy.GetCurrentPoint(pointOffset), b = enemy.GetCurrentPoint(1 + pointOffset);

        if (a != null && b != null)
        {
            // Divides the distance by the run speed, so 10 units at 5 per second is 2 seconds. If
            // either point is missing, the prior estimate is kept.
            this.estimatedDuration = (b.Position - a.Position).magnitude / enemy.VelocityRun;
        }

        return this.estimatedDuration;
    }
}
