/*
 * Turns on enemy targeting for the first LaserSight found on the enemy or its children. It then
 * marks the command done after a fixed two-second wait, run as a timed action sequence. The
 * duration estimate returns that same wait.
 */
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command used by the enemy to lock the target using a laser sight
[System.Serializable]
public class EnemyCommandLockPlayerWithLaserSight : EnemyCommand
{
    private const float delay = 2f;
    public override bool cloneable { get { return true; } }
    /// \return "LockPlayerWithLaserSight" as the Command's name
    public static string CommandName()
    {
        return "LockPlayerWithLaserSight";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandLockPlayerWithLaserSight).clone = true;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // GetComponentInChildren also searches the enemy's own object. When no LaserSight is
        // found, only the wait runs and the command still finishes.
        LaserSight laserSight = enemy.GetComponentInChildren<LaserSight>();
        if (laserSight != null)
        {
            laserSight.TargetEnemy = true;
        }

        // arbitrary delay
        Sequence delayAction = new Sequence(new FiniteTimeAction[]
        {
            new DelayTime(delay),
            new Call(() => {
                isDone = true;
            })
        });

        delayAction.Start(null);
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return delay;
    }

    public override void FixedUpdate()
    {

    }
}
