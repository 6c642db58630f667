/*
 * Sine ease-in: the inner rate runs from 0 to 1 and starts slowly, reaching about 0.29 at t = 0.5.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class EaseSine01Concave : ActionEase
    {
        public EaseSine01Concave(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            innerAction.Update(1 + Mathf.Sin((1.5f + timeRate * 0.5f) * Mathf.PI));
        }
    }

}
