/*
 * Exposes one icon's Animator and sprite through static members, so other scripts can set its
 * Animate parameter and switch its tint and shader saturation.
 */
using UnityEngine;

public class IconStarBonus : MonoBehaviour {

    static Color saturatedColor = Color.white;
    static Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);

    const int saturated = 1;
    const int desaturated = 0;

    /// <summary>
    /// These are assigned in Awake, so with several instances the last one to wake is used; Play
    /// and Stop log an error if anim is still null.
    /// </summary>
    public static Animator anim;
    public static UISprite sprite;

    static int saturationShaderProperty;

    void Awake() {
        sprite = GetComponent<UISprite>();
        anim = GetComponent<Animator>();
        saturationShaderProperty = Shader.PropertyToID("_Saturation");
    }

    public static void Play(string name) {
        if(anim != null) {
            anim.SetBool("Animate", true);
        }
        else {
            DDebug.LogError("No animator or animator requested before reference has been set", LogTags.defaultTag);
        }
    }

    public static void Stop() {
        if(anim != null) {
            anim.SetBool("Animate", false);
        }
        else {
            DDebug.LogError("No animator or animator requested before reference has been set", LogTags.defaultTag);
        }
    }

    /// <summary>
    /// Greys the sprite and sets the material's _Saturation float to 0; Saturate restores white and
    /// 1.
    /// </summary>
    public static void Desaturate() {
        sprite.color = desaturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, desaturated);
    }

    public static void Saturate() {
        sprite.color = saturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, saturated);
    }

    public static bool GetAnimateParameterFormAnimator() {
        return anim.GetBool("Animate");
    }
}
