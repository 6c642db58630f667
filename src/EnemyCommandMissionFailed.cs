using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Force the mission to fail no matter what the player may have done.
[System.Serializable]
public class EnemyCommandMissionFailed : EnemyCommand
{
    public override bool cloneable { get { return true; } }
    /// \return "MissionFailed" as the Command's name
    public static string CommandName()
    {
        return "MissionFailed";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandMissionFailed).clone = true;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // Fails the mission right away whatever the player's state, then finishes at once; the
        // estimate is therefore zero.
        MonoSingleton<PlayerManager>.instance.PlayerMissionFailed();
        isDone = true;
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        // Counts as instant in schedule estimates.
        return 0f;
    }

    public override void FixedUpdate()
    {
    }
}
