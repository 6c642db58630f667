/*
 * Pulses its own widget's alpha up and down while isGlowing is set, using the same 40-step
 * counters as GlowStarBonus, and hides the widget otherwise.
 */
using UnityEngine;

public class PulsingGlow : MonoBehaviour {

    public bool isGlowing;

    UIWidget widget;

    int counterFadeIn;
    int counterFadeOut;
    Color color = Color.white;
    int counterLimit = 40;

    void Start() {
        widget = GetComponent<UIWidget>();
        // The starting colour is kept so that hiding zeroes only the alpha, not the tint.
        color = widget.color;
    }

    void FixedUpdate() {
        if(isGlowing) {

            if(counterFadeIn >= 0) {
                ++counterFadeIn;
                widget.alpha = (counterFadeIn * 4) / 255f;
            }
            if(counterFadeIn == counterLimit) {
                counterFadeIn = -1;
                counterFadeOut = counterLimit;
            }

            if(counterFadeOut <= counterLimit && counterFadeIn == -1) {
                --counterFadeOut;
                widget.alpha = (counterFadeOut * 4) / 255f;
            }
            if(counterFadeOut == 0) {
                counterFadeOut = -1;

                counterFadeIn = 0;
            }
        }
        else {
            // The counters are not reset, so the pulse resumes where it stopped.
            widget.color = new Color(color.r, color.g, color.b, 0f);
        }
    }
}
