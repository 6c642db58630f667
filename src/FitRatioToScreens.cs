/*
 * Scales the first child's local z offset by the ratio of 16:9 to the screen aspect.
 */
using UnityEngine;

public class FitRatioToScreens : MonoBehaviour
{
    void Start()
    {
        Transform daddy = transform.GetChild(0);
       float maskOffsetConst = daddy.localPosition.z ;
        float maskPartRatio = 16.0f /9f;

        //getScreenRatio
        float screenRatio = (float)Screen.width / Screen.height;

        //factor 16:9/ screenratio
        float offsetMultiplyerFactor = screenRatio /maskPartRatio;

        //calculate Offset
        maskOffsetConst = maskOffsetConst / offsetMultiplyerFactor;
        //Set Offset
        if (Mathf.Abs(offsetMultiplyerFactor - 1) > 0.2f)
        {
            // e.g. 4:3 gives factor 0.75, so z -1 becomes -1.333, then -1.4 here since 0.75 is
            // over 0.2 from 1.
            maskOffsetConst *= 1.05f;
        }
        daddy.localPosition = new Vector3(0, 0, maskOffsetConst);
    }
}
