/*
 * Instant action that sets the target's world position to a fixed point. It reports done from the
 * start, so it runs for one step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Place : ActionInstant
    {
        private Vector3 placeTo;

        public Place(Vector3 position)
        {
            placeTo = position;
        }

        public override void Update(float timeRate)
        {
            target.transform.position = placeTo;
        }
    }

}
