/*
 * Clears the shooting target held by the enemy's EnemyShooting component and finishes at once,
 * with a zero estimate.
 */
using System;
using UnityEngine;

/// \ingroup Commands
/// Command for enemies to reset target position
[System.Serializable]
public class EnemyCommandResetTarget : EnemyCommand
{

    public override bool cloneable
    {
        get
        {
            return true;
        }
    }


    /// \return "ResetTarget" as the Command's name
    public static string CommandName()
    {
        return "ResetTarget";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandResetTarget).clone = true;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // EnemyShooting must be on the enemy's own object; otherwise GetComponent yields null and
        // this call throws.
        enemy.GetComponent<EnemyShooting>().ResetTarget();

        isDone = true;
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return 0f;
    }

    public override void FixedUpdate()
    {
    }

}
