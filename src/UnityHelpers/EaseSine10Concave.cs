/*
 * Runs the inner action backwards, its rate falling from 1 to 0 along a sine, quickly at first, to
 * about 0.29 at t = 0.5.
 */
using UnityEngine;

namespace UnityHelpers
{
    public class EaseSine10Concave : ActionEase
    {
        public EaseSine10Concave(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            innerAction.Update(1 + Mathf.Sin((1 + timeRate * 0.5f) * Mathf.PI));
        }
    }

}
