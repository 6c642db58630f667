/*
 * Fades a UIWidget's alpha on the target from its value at entry to targetAlpha, marking the
 * widget as changed on every step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class FadeUISpriteTo : ActionInterval
    {
        private UIWidget _cachedWidget;

        public FadeUISpriteTo(float alpha, float _duration)
            : base(_duration)
        {
            targetAlpha = alpha;
        }

        public float targetAlpha { get; protected set; }

        public float originalAlpha { get; protected set; }


        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);

            if (newTarget == null)
            {
                Abort();
                return;
            }

            // The widget is looked up again on each entry and the starting alpha is read then, so
            // a rerun fades from the current value.
            _cachedWidget = target.GetComponent<UIWidget>();
            originalAlpha = _cachedWidget.alpha;
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            // Fading from 0 to 1 at a rate of 0.4 gives an alpha of 0.4.
            _cachedWidget.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
            _cachedWidget.MarkAsChanged();
        }
    }

}
