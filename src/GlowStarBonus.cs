/*
 * Pulses a glow sprite's alpha while the static isGlow flag is set and keeps the star bonus icon's
 * shake animation replaying through IconStarBonus; clearing the flag hides the glow and stops the
 * shake.
 */
using UnityEngine;

public class GlowStarBonus : MonoBehaviour {

    public static bool isGlow;
    bool isShake;

    [SerializeField] UISprite glowSprite;
    UIWidget widget;

    int counterFadeIn;
    int counterFadeOut;
    int counterLimit = 40;

    void Start() {
        widget = glowSprite.GetComponent<UIWidget>();
    }

    void FixedUpdate() {
        if(isGlow) {

            // Fade-in adds 4/255 alpha per fixed step, reaching 160/255 at step 40; fade-out then
            // counts 39 down to 0, so one pulse takes roughly 80 steps.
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

            if(!isShake) {
                IconStarBonus.Play("UIStarBonusShake");
                isShake = true;
            }
            else {
                // Once the Animate parameter reads false again, isShake clears and the next step
                // plays the shake again.
                if(IconStarBonus.GetAnimateParameterFormAnimator() == false) {
                    isShake = false;
                }
            }
        }
        else {
            widget.color = new Color(1, 1, 1, 0);
            if(isShake == true) {
                IconStarBonus.Stop();
                isShake = false;
            }
        }
    }
}
