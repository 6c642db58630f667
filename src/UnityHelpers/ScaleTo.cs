/*
 * A timed action that interpolates the target's local scale, from its value on entry to a fixed
 * scale. An optional NGUI flag marks the target hierarchy as changed after every update.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class ScaleTo : ActionInterval  {
    public ScaleTo (Vector3 scale, float _duration, bool _ngui = false) : base(_duration)
    {
        targetScale = scale;
        ngui = _ngui;
    }

    public Vector3 targetScale { get; protected set; }
    public Vector3 originalScale { get; protected set; }
    private bool ngui;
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

        // Example: a start of (1,1,1), a target of (3,3,3) and a timeRate of 0.5 give (2,2,2).
        _cachedTransform.localScale = Vector3.Lerp (originalScale, targetScale, timeRate);
        if(ngui) {
            ActionInterval.MarkAsChangedRecursive(target);
        }
    }

    #endregion


  }
}
