/// <summary>
/// Lets the enemy stand on the spot and continue with the next waypoint.
/// </summary>
[System.Serializable]
public class EnemyCommandStand : EnemyCommand
{
    public EnemyCommandStand()
    {
    }

    public static string CommandName()
    {
        return "Stand";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        AnimationStateController animationController = enemy.GetComponent<AnimationStateController>();
        // Only the posture changes. The moving state is left as it was, and the command ends
        // immediately.
        animationController.statePosture = "stand";
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
