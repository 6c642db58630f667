/*
 * Instant action that turns on the Renderer on the target. It reports done from the start, so it
 * runs for one step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Show : ActionInstant
    {
        public Show()
        {
        }

        public override void Update(float timeRate)
        {
            target.GetComponent<Renderer>().enabled = true;
        }
    }

}
