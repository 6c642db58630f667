/*
 * Points the enemy's EnemyShooting at the target with the stored index, passing Vector3.up as the
 * second argument. The command finishes immediately, with a zero estimate.
 */
using System;
using UnityEngine;

/// \ingroup Commands
/// Command for enemies to set custom targeting
[System.Serializable]
public class EnemyCommandSetCustomTarget : EnemyCommand
{
    public int targetIndex;

    public override bool cloneable { get { return true; } }

    /// \return "SetCustomTarget" as the Command's name
    public static string CommandName()
    {
        return "SetCustomTarget";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandSetCustomTarget).clone = true;
        (other as EnemyCommandSetCustomTarget).targetIndex = targetIndex;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        // EnemyShooting must be on the enemy's own object. targetIndex is copied to clones and
        // passed on unchanged.
        enemy.GetComponent<EnemyShooting>().SetCustomTarget(targetIndex, Vector3.up);
        isDone = true;
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        return 0;
    }

    public override void FixedUpdate()
    {
    }
}
