/*
 * Runs an action with its time scaled by an adjustable factor. Finishes exactly when the wrapped
 * action does. Step does the integrity and pause checks itself and passes the scaled dt to the
 * inner action.
 */
using UnityEngine;

namespace UnityHelpers {
  public class Speed : Action {
    private ActionInterval innerAction;

    /// <summary>
    /// Can be changed while running. The new factor applies from the next Step.
    /// </summary>
    public float speed {
      get;
      set;
    }

    public override bool isDone {
      get {
        return innerAction.isDone;
      }
    }
    public Speed (ActionInterval action, float newSpeed)
    {
        innerAction = action;
        speed = newSpeed;
    }
    public override void Step (float dt)
    {
        if (!CheckIntegrity())
            return;

        if (pause)
            return;

        // Example: a speed of 2 turns a 0.016 s frame into 0.032 s for the inner action.
        innerAction.Step (dt * speed);
    }

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);
        innerAction.OnEnter (newTarget);
    }
    public override void OnExit ()
    {
        base.OnExit ();
        innerAction.OnExit ();
    }
  }
}
