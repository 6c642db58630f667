/*
 * Runs an interval action a set number of times back to back. The total duration is the inner
 * duration multiplied by the count. Each Step advances this action's own clock and the inner
 * action. Whenever the inner run finishes, it is exited, counted, and (unless the count is
 * reached) re-entered on the same target with the leftover time.
 */
using UnityEngine;
using UnityHelpers;

namespace UnityHelpers {
  public class Repeat : ActionInterval  {
    public int amount { get; private set; }
    private ActionInterval innerAction;
    float previousInterval;
    private int count;

    public Repeat (ActionInterval action, int num) : base(action.duration * num)
    {
        innerAction = action;
        amount = num;
    }
    public override void Step (float dt)
    {
        base.Step (dt);

        innerAction.Step (dt);
        while (innerAction.isDone) {
            // Takes off the time the finished run used since it was entered. Any positive
            // remainder is fed straight into the restarted run.
            dt -= (innerAction.interval - previousInterval);
            innerAction.OnExit ();
            count++;
            // Once amount runs have completed, the inner action stays exited and is not
            // re-entered.
            if (count >= amount)
                break;

            innerAction.OnEnter(target);
            if (dt > 0) {
                innerAction.Step (dt);
            }

            // Becomes the baseline for measuring how much time the next run consumes.
            previousInterval = innerAction.interval;
        }
    }
    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        innerAction.OnEnter (newTarget);
        previousInterval = innerAction.interval;
        count = 0;
    }
    public override void OnExit ()
    {
        base.OnExit ();
        innerAction.OnExit ();
    }
  }
}
