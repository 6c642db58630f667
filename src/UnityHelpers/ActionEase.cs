/*
 * Wraps an ActionInterval and takes over its duration. Entry and exit are forwarded so the inner
 * action shares the target. Subclasses advance their own interval and drive the inner action's
 * Update with a reshaped time rate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public abstract class ActionEase : ActionInterval
    {
        public ActionEase(ActionInterval action)
            : base(action.duration)
        {
            innerAction = action;
        }

        public ActionInterval innerAction
        {
            get;
            private set;
        }

        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);
            innerAction.OnEnter(newTarget);
        }

        public override void OnExit()
        {
            base.OnExit();
            innerAction.OnExit();
        }
    }

}
