/// <summary>
/// Moves the enemy on a straight line to the position of the next waypoint with strafing.
/// </summary>
[System.Serializable]
public class EnemyCommandStrafe : EnemyCommandWalk
{
    public bool fromCrouch;
    public bool toCrouch;
    public bool leftSide;
    public bool strafeRun;

    public EnemyCommandStrafe()
    {
    }

    public static new string CommandName()
    {
        return "Strafe";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandStrafe).fromCrouch = fromCrouch;
        (other as EnemyCommandStrafe).toCrouch = toCrouch;
        (other as EnemyCommandStrafe).leftSide = leftSide;
        (other as EnemyCommandStrafe).strafeRun = strafeRun;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        // reset back because we are statinc the velocities in velocityRunStrafe from start (applies on empty vel override on start)
        targetOriginalVelocity = enemy.velocityRunStrafe;
        targetVelocity = enemy.VelocityRunStrafe;
        // Velocities and moving state are set before base.StartCommand so the base setup starts
        // with the enemy's strafe speed; strafeRun picks the strafe state, otherwise run.
        targetMovingState = strafeRun ? "strafe" : "run";

        base.StartCommand(enemy);

        //Set animation params
        if (fromCrouch && toCrouch)
        {
            animController.statePosture = "crouch";
        }
        else if (!fromCrouch && toCrouch)
        {
            animController.statePosture = "crouch";
        }
        else if (fromCrouch && !toCrouch)
        {
            animController.statePosture = "standing";
        }
        else if (!fromCrouch && !toCrouch)
        {
            animController.statePosture = "stand";
        }

        // leftSide picks the left strafe direction, otherwise right, and SetIsDone clears it
        // again.
        animController.stateDirection = leftSide ? "left" : "right";
    }
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        WayPoint fromPoint = enemy.GetCurrentPoint(pointOffset);
        WayPoint toPoint = enemy.GetCurrentPoint(1 + pointOffset);

        // Distance between the current and next waypoint over the strafe speed, so 10 units at 5
        // give 2 seconds; with a missing waypoint the previous estimate is kept.
        if (fromPoint != null && toPoint != null)
        {
            estimatedDuration = (toPoint.Position - fromPoint.Position).magnitude / enemy.VelocityRunStrafe;
        }

        return estimatedDuration;
    }
    /// <summary>
    /// On completion the posture settles to crouch or stand according to toCrouch, and the
    /// direction is reset to a blank state.
    /// </summary>
    protected override void SetIsDone()
    {
        base.SetIsDone();

        animController.statePosture = toCrouch ? "crouch" : "stand";

        animController.stateDirection = " ";
    }
}
