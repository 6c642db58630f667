/*
 * Fades a UITexture's alpha on the target from its value at entry to targetAlpha, marking the
 * texture as changed on every step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class FadeUITextureTo : ActionInterval
    {
        private UITexture texture;

        public FadeUITextureTo(float alpha, float _duration)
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

            // The texture is looked up again on each entry and the starting alpha is read then, so
            // a rerun fades from the current value.
            texture = target.GetComponent<UITexture>();
            originalAlpha = texture.alpha;
        }

        public override void Update(float timeRate)
        {
            base.Update(timeRate);

            if (target == null)
            {
                return;
            }

            texture.alpha = Mathf.Lerp(originalAlpha, targetAlpha, timeRate);
            texture.MarkAsChanged();
        }
    }

}
