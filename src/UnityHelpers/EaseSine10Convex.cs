/*
 * Runs the inner action backwards, its rate falling from 1 to 0 along a sine, slowly at first, to
 * about 0.71 at t = 0.5.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class EaseSine10Convex : ActionEase
    {
        public EaseSine10Convex(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            innerAction.Update(Mathf.Sin((0.5f + timeRate * 0.5f) * Mathf.PI));
        }
    }

}
