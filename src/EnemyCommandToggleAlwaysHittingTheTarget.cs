/// <summary>
/// Toggle the conpontent EnemyShooting with the same name to sync the hit flag with the WayPoint
/// </summary>
[System.Serializable]
public class EnemyCommandToggleAlwaysHittingTheTarget : EnemyCommand
{
    public EnemyCommandToggleAlwaysHittingTheTarget()
    {
    }

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "ToggleAlwaysHittingTheTarget";
    }

    /// <summary>
    /// Only the clone flag is set, because this command has no configuration to copy.
    /// </summary>
    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandToggleAlwaysHittingTheTarget).clone = true;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        EnemyShooting shooting = enemy.GetComponent<EnemyShooting>();

        base.StartCommand(enemy);

        // Each run inverts the flag, so two runs restore the original setting, and the command
        // never sets it to a fixed on or off value.
        shooting.AlwaysHitTheTarget = !shooting.AlwaysHitTheTarget;

        isDone = true;
    }

    /// <summary>
    /// Reported as taking no time because the flip happens entirely in StartCommand.
    /// </summary>
    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return 0;
    }

    public override void FixedUpdate()
    {
    }
}
