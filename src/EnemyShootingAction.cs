/// <summary>
/// One step of an enemy's shooting plan: what to do and for how long. EnemyShooting edits both
/// while it replans (a hit turned into a miss, a shortened wait).
/// </summary>
public class EnemyShootingAction
{
    public EnemyShootingActionType type;
    public float duration;

    public EnemyShootingAction(EnemyShootingActionType type, float duration)
    {
        this.type = type;
        this.duration = duration;
    }
}
