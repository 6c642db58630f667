/// <summary>
/// Moves the enemy on a straight line to the position of the next waypoint with strafing and shooting to the player.
/// </summary>
[System.Serializable]
public class EnemyCommandStrafeAndShoot : EnemyCommandStrafe
{
    public EnemyCommandStrafeAndShoot()
    {
    }

    public static new string CommandName()
    {
        return "StrafeAndShoot";
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // The full strafe setup runs first, then the enemy is flagged as strafing and starts
        // shooting if it has an EnemyShooting, whether or not that component is enabled.
        target.isStrafeing = true;

        EnemyShooting shooting = target.GetComponent<EnemyShooting>();
        if (shooting != null)
        {
            shooting.StartShooting();
        }
    }
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        // The same estimate as the plain strafe: distance over the enemy's strafe speed.
        WayPoint fromPoint = enemy.GetCurrentPoint(pointOffset);
        WayPoint toPoint = enemy.GetCurrentPoint(1 + pointOffset);

        if (fromPoint != null && toPoint != null)
        {
            estimatedDuration = (toPoint.Position - fromPoint.Position).magnitude / enemy.VelocityRunStrafe;
        }

        return estimatedDuration;
    }

    /// <summary>
    /// The strafing flag and the shooting are undone before base.SetIsDone resets posture and
    /// direction, which reverses the order used in StartCommand.
    /// </summary>
    protected override void SetIsDone()
    {
        target.isStrafeing = false;

        EnemyShooting shooting = target.GetComponent<EnemyShooting>();
        if (shooting != null)
        {
            shooting.StopShooting();
        }

        base.SetIsDone();
    }
}
