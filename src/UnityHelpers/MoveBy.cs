/*
 * Moves the target's world position by totalOffset over the duration, measured from the position
 * at entry. Optional per-axis ease delegates reshape the progress on each axis. Progress freezes
 * while the PlayerManager singleton reports paused.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class MoveBy : ActionInterval
    {
        public delegate float EaseDelegate(float timeRate);

        private EaseDelegate xDelegate;
        private EaseDelegate yDelegate;
        private EaseDelegate zDelegate;

        private bool anyDelegate;
        private Transform _cachedTransform;

        public MoveBy(Vector3 offset, float _duration, EaseDelegate xEase = null, EaseDelegate yEase = null, EaseDelegate zEase = null)
            : base(_duration)
        {
            totalOffset = offset;
            xDelegate = xEase;
            yDelegate = yEase;
            zDelegate = zEase;

            // Precomputed so the case with no delegates takes the single multiply path.
            anyDelegate = xDelegate != null ||
                          yDelegate != null ||
                          zDelegate != null;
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
            originalPosition = _cachedTransform.position;
        }

        public override void Update(float timeRate)
        {

            // Returning before base.Update leaves interval unchanged, so the next rate computed by
            // Step resumes from where the move stopped.
            if (MonoSingleton<PlayerManager>.instance.paused) return;
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            if (anyDelegate)
            {
                // Axes without a delegate use the raw rate. Delegate results are not clamped, so
                // values outside 0 to 1 place the target beyond the start or the end.
                Vector3 ease = new Vector3(timeRate, timeRate, timeRate);
                if (xDelegate != null)
                {
                    ease.x = xDelegate(timeRate);
                }

                if (yDelegate != null)
                {
                    ease.y = yDelegate(timeRate);
                }

                if (zDelegate != null)
                {
                    ease.z = zDelegate(timeRate);
                }

               
                // Example: offset (2, 0, 0) with an x delegate of t squared gives 0.25 at rate
                // 0.5, moving the target 0.5 along x.
                _cachedTransform.position = originalPosition + new Vector3(totalOffset.x * ease.x, totalOffset.y * ease.y, totalOffset.z * ease.z);
            }
            else
            {
                // Example: offset (0, 4, 0) at rate 0.25 puts the target 1 unit above its start.
                _cachedTransform.position = originalPosition + totalOffset * timeRate;
            }
        }
    }

}
