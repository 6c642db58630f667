/*
 * Plays an interval action backwards over the same duration by giving its Update the complement of
 * the time fraction. The inner action is entered normally, so it records the target's current
 * state as its start. The reversed run therefore begins at the inner action's end value and
 * finishes at that recorded state.
 */
using UnityEngine;
using UnityHelpers;

namespace UnityHelpers {
  public class ReverseTime : ActionInterval  {
    ActionInterval innerAction;

    public ReverseTime (ActionInterval action) : base(action.duration)
    {
        innerAction = action;
    }
    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        // Example: at a timeRate of 0.25 the inner action is updated at 0.75.
        innerAction.Update (1 - timeRate);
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
