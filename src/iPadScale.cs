/*
 * Uses the same 4:3 test: 1920x1080 gives 1440, which is above 1188, so it returns false.
 */
using UnityEngine;

public class iPadScale : MonoBehaviour {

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
