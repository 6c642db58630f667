/*
 * Sine ease-out: the inner rate rises from 0 to 1, fastest at the start, reaching about 0.71 at t
 * = 0.5.
 */
using UnityEngine;

namespace UnityHelpers
{
    public class EaseSine01Convex : ActionEase
    {
        public EaseSine01Convex(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            innerAction.Update(Mathf.Sin(timeRate * 0.5f * Mathf.PI));
        }
    }

}
