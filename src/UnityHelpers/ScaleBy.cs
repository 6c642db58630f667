/*
 * A timed action that changes the target's local scale relative to its scale on entry, in one of
 * two modes. In multiply mode the end scale is the original multiplied componentwise by the
 * offset. Otherwise the offset is added in proportion to the time fraction.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class ScaleBy : ActionInterval  {
    public ScaleBy (Vector3 scale, float _duration, bool _mult = false) : base(_duration)
    {
        offsetScale = scale;
        mult = _mult;
    }
    private bool mult;
    public Vector3 offsetScale { get; protected set; }
    public Vector3 originalScale { get; protected set; }

    #region implemented abstract members of Action


    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }
        _cachedTransform = target.transform;

        originalScale = _cachedTransform.localScale;
    }
    private Transform _cachedTransform;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        if (mult) {
            // Vector3 is a value type, so Scale changes only this copy and originalScale is left
            // intact.
            var ts = originalScale;
            ts.Scale (offsetScale);
            // Example: original (2,2,2), offset (3,1,1) and a timeRate of 0.5 give (4,2,2).
            _cachedTransform.localScale = Vector3.Lerp (originalScale, ts, timeRate);
        } else {
            // Example: original (2,2,2), offset (3,1,1) and a timeRate of 0.5 give (3.5,2.5,2.5).
            _cachedTransform.localScale = originalScale + offsetScale * timeRate;
        }
    }

    #endregion


  }
}
