/*
 * Pulses a glow sprite in fixed steps while the static isGlow flag, shared by every instance, is
 * set: alpha climbs over 40 steps, falls over 40, then repeats. When the flag is off the widget
 * colour is set to fully transparent white.
 */
using UnityEngine;

public class GlowFreeBonus : MonoBehaviour {
    public static bool isGlow = false;
    [SerializeField]
    private UISprite glowSprite;
    private UIWidget widget;
    private int counterFadeIn = 0;
    private int counterFadeOut = 0;
    private int counterLimit = 40;

    void Start()
    {
        try
        {
            widget = glowSprite.GetComponent<UIWidget>();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("UIWidget doesen't exist, error: " + e);
        }
    }

    void FixedUpdate()
    {
        if (isGlow) {

            if (counterFadeIn >= 0) {
                counterFadeIn++;
                // Each step adds 4/255 of alpha, so after 40 steps it peaks at 160/255, about
                // 0.63.
                widget.alpha = (counterFadeIn * 4f) / 255f;
            }

            if (counterFadeIn == counterLimit) {
                counterFadeIn = -1;
                counterFadeOut = counterLimit;
            }

            if (counterFadeOut <= counterLimit && counterFadeIn == -1) {
                counterFadeOut--;
                widget.alpha = (counterFadeOut * 4f) / 255f;
            }

            if (counterFadeOut == 0) {
                counterFadeOut = -1;
                counterFadeIn = 0;
            }

        } else {
            // The counters are not reset here, so turning isGlow back on resumes the cycle where
            // it stopped.
            widget.color = new Color(1, 1, 1, 0);
        }
    }
}
