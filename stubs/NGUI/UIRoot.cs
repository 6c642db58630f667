// Stand-in for NGUI (UIRoot): the UI's virtual height (a fixed-size root) and the pixel size adjustment.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    public int activeHeight { get { return manualHeight; } }

    public float pixelSizeAdjustment
    {
        get
        {
            int h = Screen.height;
            return h > 0 ? (float)activeHeight / h : 1f;
        }
    }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = go != null ? NGUITools.FindInParents<UIRoot>(go) : null;
        return root != null ? root.pixelSizeAdjustment : 1f;
    }
}
