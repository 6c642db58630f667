/*
 * Drives the inner action out and back: its rate rises from 0 to 1 at t = 0.5 and returns to 0 at
 * t = 1.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class EaseSineInOut : ActionEase
    {
        public EaseSineInOut(ActionInterval action) : base(action)
        {
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);
            innerAction.Update(Mathf.Sin(timeRate * Mathf.PI));
        }
    }

}
