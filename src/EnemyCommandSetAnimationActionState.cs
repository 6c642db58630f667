/*
 * Puts the enemy's animator into a named special action for a set time. Afterwards it resets both
 * the action and moving states to a single space and finishes. The reset runs from a timed action
 * sequence, and an empty name resets the states at once.
 */
using System;
using UnityEngine;
using UnityHelpers;

/// \ingroup Commands
/// Command for enemies to change its animation action state (E.g. empty or run)
[System.Serializable]
public class EnemyCommandSetAnimationActionState : EnemyCommand
{
    public string actionStateName;
    public float duration = 1;
    public override bool cloneable { get { return true; } }

    /// \return "SetAnimationActionState" as the Command's name
    public static string CommandName()
    {
        return "SetAnimationActionState";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandSetAnimationActionState).clone = true;
        (other as EnemyCommandSetAnimationActionState).duration = this.duration;
        (other as EnemyCommandSetAnimationActionState).actionStateName = this.actionStateName;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        // set the state
        if (!string.IsNullOrEmpty(actionStateName))
        {

            enemy.anim.stateAction = actionStateName;
            // The action and moving states are set together here and later reset together.
            enemy.anim.stateMoving = "specialAction";

            // call back sentinel
            if (duration > 0f)
            {

                // arbitrary delay
                Sequence delayAction = new Sequence(new FiniteTimeAction[]
                {
                    new DelayTime(duration),
                    new Call(() => {
                        // A single space, not an empty string, is the reset value here and in the
                        // empty-name branch.
                        enemy.anim.stateAction = " ";
                        enemy.anim.stateMoving = " ";
                        isDone = true;
                    })
                });
                delayAction.Start(null);
            }
            else
            {
                // A duration of zero or less leaves the action playing and finishes immediately.
                isDone = true;
            }
        }
        // reset the state
        else
        {
            enemy.anim.stateAction = " ";
            enemy.anim.stateMoving = " ";
            isDone = true;
        }
    }

    public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
    {
        // Returns duration even when the name is empty and the command ends at once.
        this.estimatedDuration = duration;
        return duration;
    }

    public override void FixedUpdate()
    {
    }
}
