/*
 * Exponential ease-in: the inner rate starts slowly and climbs steeply toward the end.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class EaseExponentialIn : ActionEase
    {
        public EaseExponentialIn(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            // Past 0.1 the rate is 2^(10(t−1)), which gives 0.03125 at t = 0.5 and 1 at t = 1.
            // Below 0.1, a straight line from 0 meets that curve at 2^−9 = 0.001953125.
            innerAction.Update((timeRate <= 0.1f) ? (timeRate * 0.001953125f / 0.1f) : (Mathf.Pow(2, 10 * (timeRate / 1 - 1))));
        }
    }

}
