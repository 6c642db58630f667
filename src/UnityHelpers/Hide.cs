/*
 * Instant action that turns off the Renderer on the target. It reports done from the start, so it
 * runs for one step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Hide : ActionInstant
    {
        public Hide()
        {
        }

        public override void Update(float timeRate)
        {
            target.GetComponent<Renderer>().enabled = false;
        }
    }
}
