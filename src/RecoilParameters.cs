/*
 * Serializable per-weapon recoil and zoom-shake settings that CameraRecoil copies from the current
 * weapon. The recoil curves are evaluated at Recoil between 0 and 1, and the zoom-shake curves at
 * a cycle phase between 0 and 1.
 */
using System;
using UnityEngine;

[Serializable]
public class RecoilParameters
{
    public AnimationCurve recoilCurveX;
    public AnimationCurve recoilCurveY;
    public AnimationCurve positionOffsetCurve;

    public AnimationCurve zoomShakeCurveX;
    public AnimationCurve zoomShakeCurveY;
    /// <summary>
    /// Both components must be non-zero for zoom shake to run; each one divides elapsed time to
    /// give a cycle count.
    /// </summary>
    public Vector2 zoomShakeCycleDuration;
    public float zoomShakeMagnitude;


    public float recoilsDecreaseFactor = 2;
    public float recoilsDecreaseFactorAcceleration = 3;
    public float recoilsIncreaseFactor = 0.5f;
    public float cameraMaxDisplacement = 12;
    public float recoilZoomFactor = 0.1f;

    public Vector2 weaponRecoilFactor = new Vector2(5, 15);
    public float sightMinSize = 25;
    public float sightMaxSizeIncrease = 40;
    public float accuracyMin = 95;
    public float accuracyMax = 60;
}
