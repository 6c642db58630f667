/*
 * Wraps any action and keeps it running indefinitely, since isDone is always false. Each Step
 * applies the integrity and pause checks and then calls the inner action's parameterless Step, so
 * this frame's dt is not passed on.
 */
using UnityEngine;

namespace UnityHelpers {
  public class Schedule : Action {

    public override bool isDone {
      get {
        return false;
      }
    }

    private Action innerAction;

    public Schedule (Action action)
    {
        innerAction = action;
    }
    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        innerAction.OnEnter (newTarget);
    }
    public override void Step (float dt)
    {
        if (!CheckIntegrity())
            return;

        if (pause)
            return;

        innerAction.Step ();
    }
    public override void OnExit ()
    {
        base.OnExit ();
        innerAction.OnExit ();
    }
  }
}
