/*
 * Zero-duration action whose Step runs Update(1) once the target check passes. Unless a subclass
 * overrides isDone, it reports done from the start, so the manager ends it right after its first
 * step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public abstract class ActionInstant : FiniteTimeAction
    {
        public ActionInstant()
            : base(0)
        {
        }

        public override void Step(float dt)
        {
            if (!CheckIntegrity())
            {
                return;
            }

            Update(1);
        }

        public abstract void Update(float timeRate);
    }

}
