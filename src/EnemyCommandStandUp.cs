/// <summary>
/// Lets the enemy stand up on the spot and continue with the next waypoint.
/// </summary>
[System.Serializable]
public class EnemyCommandStandUp : EnemyCommand
{
    public EnemyCommandStandUp()
    {
    }

    public static string CommandName()
    {
        return "StandUp";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        AnimationStateController animationController = enemy.GetComponent<AnimationStateController>();
        // The moving state changes, not the posture. The command does not wait for the animation.
        animationController.stateMoving = "standUp";
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
