/*
 * Changes the intensity of the Light on the target over the duration, from its value at entry to
 * targetIntensity.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class IntensityLightTo : ActionInterval
    {
        public IntensityLightTo(float intensity, float _duration)
            : base(_duration)
        {
            targetIntensity = intensity;
        }

        public float targetIntensity { get; protected set; }

        public float originalIntensity { get; protected set; }


        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);

            if (newTarget == null)
            {
                Abort();
                return;
            }

            // The starting intensity is read on entry, so a rerun begins from the current value.
            originalIntensity = target.GetComponent<Light>().intensity;
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            // The Light is fetched on every step. For example, halfway from 1 to 3 the intensity
            // is 2.
            target.GetComponent<Light>().intensity = Mathf.Lerp(originalIntensity, targetIntensity, timeRate);
        }
    }

}
