/*
 * Sizes the sibling UIPanel's soft clip to the full screen width in NGUI units and shifts the
 * panel so content placed at its origin lines up with the left screen edge. Example: width 1000
 * and elementSize 226 give a clip offset of 387, and the panel moves to x = -387, so a 226-wide
 * element centred at local 0 spans -500 to -274.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class FullScreenClipSetter : MonoBehaviour
{

    public int elementSize = 226;

    // Use this for initialization
    void Start()
    {
        ApplyClipRange();
        ApplyWidth();
    }

    /// <summary>
    /// Converts Screen.width from pixels to NGUI units: it multiplies by the root's pixel-size
    /// adjustment, rounds up, then divides by the x scale of the UICamera found in the parents.
    /// </summary>
    float ComputeWidth()
    {
        float width = Screen.width;

        float adjustment = UIRoot.GetPixelSizeAdjustment(gameObject); 
        width = Mathf.Ceil(width * adjustment);

        UICamera cam = NGUITools.FindInParents<UICamera>(gameObject);
        float scale = cam.transform.localScale.x;
        width /= scale;

        return width;
    }

    void ApplyClipRange()
    {
        int width = (int)ComputeWidth();
        // The subtraction and halving happen on ints, so an odd difference is truncated before the
        // value becomes a float.
        float clipRange = (width - elementSize) / 2;

        UIPanel panel = GetComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.clipSoftness = Vector2.zero;
        Vector4 cr = panel.clipRange;
        cr.x = clipRange;
        panel.clipRange = cr;
        Vector3 pos = transform.localPosition;
        // Moving the panel by the opposite of the clip offset keeps the clip rectangle centred
        // where it was while its contents slide left.
        pos.x = -clipRange;
        transform.localPosition = pos;
    }

    void ApplyWidth()
    {
        float width = ComputeWidth();
        UIPanel panel = GetComponent<UIPanel>();
        Vector4 cr = panel.clipRange;
        cr.z = width;
        panel.clipRange = cr;
    }
}
