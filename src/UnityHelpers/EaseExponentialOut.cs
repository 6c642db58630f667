/*
 * Exponential ease-out that lands exactly on 1, with an optional blend toward linear progress.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class EaseExponentialOut : ActionEase
    {
        private float scale_ = 1;

        public EaseExponentialOut(ActionInterval action) : base(action)
        {
        }

        public EaseExponentialOut(ActionInterval action, float scale)
            : base(action)
        {
            scale_ = scale;
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            //f(t) = -2^(-10 t/T) + 1 = -Mathf.Pow(2, -10 * timeRate / 1) + 1
            float newTimeRate = CalculateDefaultExponential(timeRate);
            // From t = 0.7 the curve is blended linearly toward 1. It then reaches exactly 1 at t
            // = 1 instead of 1 − 2^−10, and it matches the unbent curve at 0.7.
            if (timeRate >= 0.7f)
            {
                //		f(t) = (t - 0.7) / 0.3 * (1 - a) + a, if t >= 0.7
                newTimeRate = (timeRate - (0.7f)) / 0.3f * (1 - newTimeRate) + newTimeRate;
            }
            // A scale below 1 mixes the curve with linear time. For example, scale 0.5 at t = 0.1
            // gives 0.5 × 0.5 + 0.1 × 0.5 = 0.3. A scale of 1 or more leaves the curve as it is.
            if (scale_ < 1)
            {
                newTimeRate = newTimeRate * scale_ + timeRate * (1 - scale_);
            }
            innerAction.Update(newTimeRate);
        }

        private float CalculateDefaultExponential(float timeRate)
        {
            return -Mathf.Pow(2, -10 * timeRate / 1f) + 1;
        }
    }

}
