/*
 * A timed action that changes a Light's color, range and intensity together, from their values on
 * entry to fixed targets. OnEnter caches the Light and its three starting values. Each Update
 * interpolates all three with the same time fraction, so they arrive together.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class TweenLight : ActionInterval  {
    public TweenLight (Color color, float range, float intensity, float _duration) : base(_duration)
    {
        targetColor = color;
        targetRange = range;
        targetIntensity = intensity;
    }

    public Color targetColor { get; protected set; }
    public Color originalColor { get; protected set; }
    public float targetRange { get; protected set; }
    public float originalRange { get; protected set; }
    public float targetIntensity { get; protected set; }
    public float originalIntensity { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }

        // The Light is cached once here, so Update does no component lookups. The target must
        // carry a Light.
        _cachedLight = target.GetComponent<Light>();
        originalColor = _cachedLight.color;
        originalRange = _cachedLight.range;
        originalIntensity = _cachedLight.intensity;
    }
    private Light _cachedLight;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        // Color, range and intensity share one timeRate. Example: an intensity of 1 moving to 3 is
        // 2 at a timeRate of 0.5.
        _cachedLight.color = Color.Lerp (originalColor, targetColor, timeRate);
        _cachedLight.range = Mathf.Lerp (originalRange, targetRange, timeRate);
        _cachedLight.intensity = Mathf.Lerp (originalIntensity, targetIntensity, timeRate);
    }

    #endregion


  }
}
