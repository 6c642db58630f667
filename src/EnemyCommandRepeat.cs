/*
 * Runs a wrapped command a set number of times, or endlessly when the amount is negative.
 * StartCommand keeps a clone of the wrapped command as a template, and FixedUpdate ticks the live
 * command. Each time the live command finishes, a fresh clone of the template replaces it and
 * starts, until the counter reaches the amount.
 */
using System;
using UnityEngine;

/// \ingroup Commands
/// Stores a command to be repeatedly used for a given number of times.
[System.Serializable]
public class EnemyCommandRepeat : EnemyCommand
{
    /// The Command to be repeated.
    public EnemyCommand otherCommand;

    private EnemyCommand prefabCommand;
    /// Amount the command will be repeated.
    public int amount = 1;
    private int counter = 0;
    public override bool cloneable { get { return true; } }

    /// \return "Repeat" as the Command's name
    public static string CommandName()
    {
        return "Repeat";
    }

    public override void Destroy()
    {
        // Instances that are not clones return here and release nothing, not even through the base
        // Destroy.
        if (!isClone)
        {
            return;
        }
        if (otherCommand)
        {
            otherCommand.Destroy();
            otherCommand = null;
        }
        if (prefabCommand)
        {
            prefabCommand.Destroy();
            prefabCommand = null;
        }
        base.Destroy();
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandRepeat).clone = true;
        (other as EnemyCommandRepeat).otherCommand = this.otherCommand.Clone();
        (other as EnemyCommandRepeat).amount = this.amount;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        if (otherCommand)
        {
            // clone the other command the first time
            prefabCommand = otherCommand.Clone();
            // With an amount of zero, the wrapped command is never started. FixedUpdate still
            // ticks it, and counts one run once it reports done.
            if (amount != 0)
            {
                otherCommand.StartCommand(enemy);
            }
        }
        else
        {
            isDone = true;
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        if (amount < 0)
        {
            // A negative amount counts as 999 repeats in the estimate. For example, a 2-second
            // command estimates to 1998 seconds.
            this.estimatedDuration = this.otherCommand.EstimateDuration(enemy, pointOffset, accumulatedDuration) * 999;
        }
        else
        {
            this.estimatedDuration = this.otherCommand.EstimateDuration(enemy, pointOffset, accumulatedDuration) * amount;
        }

        return this.estimatedDuration;
    }

    public override void FixedUpdate()
    {
        if (otherCommand)
        {
            otherCommand.FixedUpdate();
            if (otherCommand.isDone)
            {
                counter++;
                // With amount 3, the first and second finishes each restart a clone, and the third
                // ends the command.
                if (counter < amount || amount < 0)
                {
                    // clone command and run it again
                    otherCommand = prefabCommand.Clone();
                    // The new clone is started on target rather than on a passed-in enemy.
                    otherCommand.StartCommand(target);
                }
                else
                {
                    isDone = true;
                }
            }
        }
        else
        {
            isDone = true;
        }
    }
}
