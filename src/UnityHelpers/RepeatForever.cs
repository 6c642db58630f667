/*
 * Loops an interval action without end. isDone always returns false, so only an external stop ends
 * it. Each Step does the integrity and pause checks itself in place of calling base.Step. It then
 * re-enters the inner action each time it completes, carrying over the leftover time.
 */
using UnityEngine;

namespace UnityHelpers {
  public class RepeatForever : Action {

    public override bool isDone {
      get {
        return false;
      }
    }

    private ActionInterval innerAction;

    float previousInterval;

    public RepeatForever (ActionInterval action)
    {
        innerAction = action;
    }
    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        innerAction.OnEnter (newTarget);
        previousInterval = innerAction.interval;
    }
    public override void Step (float dt)
    {
        if (!CheckIntegrity())
            return;

        if (pause)
            return;

        innerAction.Step (dt);
        while (innerAction.isDone) {
            // Removes the time the finished run consumed since it was entered. A positive
            // remainder is stepped into the fresh run.
            dt -= (innerAction.interval - previousInterval);
            innerAction.OnExit ();
            innerAction.OnEnter(target);
            if (dt > 0) {
                innerAction.Step (dt);
            }

            previousInterval = innerAction.interval;
        }
    }
    public override void OnExit ()
    {
        base.OnExit ();
        innerAction.OnExit ();
    }
  }
}
