/*
 * Runs an interval action at a fixed speed factor. The outer duration is the inner duration
 * divided by the factor, so both clocks end together.
 */
using UnityEngine;

namespace UnityHelpers {
  public class SpeedConst : ActionInterval  {
    public float speed { get; private set; }
    ActionInterval innerAction;

    /// <summary>
    /// Example: a 4 s action at a speed of 2 gets a duration of 2 s.
    /// </summary>
    public SpeedConst (ActionInterval action, float newSpeed) : base(action.duration/newSpeed)
    {
        innerAction = action;
        speed = newSpeed;
    }
    public override void Step (float dt)
    {
        base.Step (dt);

        // Each outer dt is multiplied by the factor so the inner action keeps pace with the
        // shortened outer duration.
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
