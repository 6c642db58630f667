/*
 * Fades the alpha of a UIWidget on the target, or of a UIPanel when there is no widget, over the
 * duration. The fade runs from the value read at entry to targetAlpha, so a rerun starts from
 * wherever the alpha currently is.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class FadeUIPanelTo : ActionInterval
    {
        private UIWidget cachedWidget;
        private UIPanel cachedPanel;

        public FadeUIPanelTo(float alpha, float _duration)
            : base(_duration)
        {
            targetAlpha = alpha;
        }

        public float targetAlpha { get; protected set; }

        public float originalAlpha { get; protected set; }


        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);

            // Without a target the action aborts and skips the component lookups.
            if (newTarget == null)
            {
                Abort();
                return;
            }

            // The widget lookup is kept across runs, and the panel is looked up only when no
            // widget was found. With neither component present, the fade changes nothing.
            if (cachedWidget == null)
            {
                cachedWidget = target.GetComponent<UIWidget>();
            }

            if (cachedWidget == null)
            {
                cachedPanel = target.GetComponent<UIPanel>();
            }

            if (cachedWidget != null)
            {
                originalAlpha = cachedWidget.alpha;
            }
            else if (cachedPanel != null)
            {
                originalAlpha = cachedPanel.alpha;
            }
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            if (cachedWidget != null)
            {
                // Mathf.Lerp clamps the rate to the range 0 to 1. For example, fading from 1 to 0
                // at a rate of 0.25 gives 0.75.
                cachedWidget.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
            }
            else if (cachedPanel != null)
            {
                cachedPanel.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
            }
        }
    }

}
