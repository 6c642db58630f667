/*
 * Moves the target's local position by totalOffset linearly over the duration, measured from the
 * local position at entry.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class MoveLocalBy : ActionInterval
    {
        private Transform _cachedTransform;

        public MoveLocalBy(Vector3 offset, float _duration) : base(_duration)
        {
            totalOffset = offset;
        }

        public Vector3 totalOffset { get; protected set; }

        public Vector3 originalPosition { get; protected set; }


        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);

            if (newTarget == null)
            {
                Abort();
                return;
            }

            _cachedTransform = target.transform;
            // The start is read on entry, so a rerun offsets from the current local position.
            originalPosition = _cachedTransform.localPosition;
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            // Example: offset (0, 0, 3) at rate 1/3 puts the target 1 unit along local z from its
            // start.
            _cachedTransform.localPosition = originalPosition + totalOffset * timeRate;
        }
    }
}
