/// <summary>
/// Using the EnemyHitting attack variant, tells the enemy to taunt once and waits until the animation has ended. If
/// the EnemyHitting component is not used, the absolute animation name needs to be KeyAnimationNameWithLayer.Taunt_XXX, where XXX
/// is the variant. In this case the variant defined in this waypoint is not used.
/// </summary>
[System.Serializable]
public class EnemyCommandTaunt : EnemyCommand
{
    const float duration = 1f;

    public int variant = 1;

    Enemy enemy;

    public EnemyCommandTaunt()
    {
    }

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "Taunt";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandTaunt).clone = true;
        (other as EnemyCommandTaunt).variant = variant;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        EnemyHitting hitting = enemy.GetComponent<EnemyHitting>();
        this.enemy = enemy;

        if (hitting != null)
        {
            hitting.CurrentAttackVariant = variant;
            hitting.PlayTauntAnimation();
        }

        // The command always waits a fixed 1 s, whatever the animation length.
        new UnityHelpers.Sequence
        (
           new UnityHelpers.DelayTime(duration),
           new UnityHelpers.Call(() =>
           {
               isDone = true;
               // " " clears the action state so the taunt does not repeat.
               enemy.anim.stateAction = " ";
           })
        ).Start();
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        estimatedDuration = duration;
        return duration;
    }

    public override void FixedUpdate()
    {
    }
}
