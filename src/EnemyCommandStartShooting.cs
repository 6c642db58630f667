/// <summary>
/// Starts shooting for the Enemy.
/// </summary>
[System.Serializable]
public class EnemyCommandStartShooting : EnemyCommand
{
    public EnemyCommandStartShooting()
    {
    }

    public static string CommandName()
    {
        return "StartShooting";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        EnemyShooting shooting = enemy.GetComponent<EnemyShooting>();
        // Shooting starts only when the enemy has an enabled EnemyShooting, and the command
        // finishes at once either way, without waiting for any shots.
        if (shooting != null && shooting.enabled)
        {
            shooting.StartShooting();
        }

        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
