/*
 * IsIpad treats a screen as 4:3 when width * 3/4 is within 10% of the height; 2048x1536 gives
 * exactly 1536.
 */
using UnityEngine;


[RequireComponent(typeof(UIPanel))]
public class iPadPanelClippingScale : MonoBehaviour {

    public float scale = 0.88f;

    void Awake () {
    }

    public static bool IsIpad()
    {
        float scale = 4f / 3f;
        float calc = Screen.width / scale;
        if (calc < Screen.height * 1.1f && calc > Screen.height * 0.9f) return true;
        return false;
    }
}
