/*
 * A timed action that moves a target's local position in a straight line, from where it was on
 * entry to a fixed point. OnEnter caches the transform and records the start position. Each Update
 * then interpolates by the time fraction. With the ngui flag set, the target hierarchy is also
 * marked as changed after every move.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class MoveLocalTo : ActionInterval  {
    public MoveLocalTo (Vector3 pos, float _duration, bool _ngui = false) : base(_duration)
    {
        targetPosition = pos;
        ngui = _ngui;
    }

    private bool ngui;
    public Vector3 targetPosition { get; protected set; }
    public Vector3 originalPosition { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        // With no target the action aborts, and neither the transform nor the start position is
        // recorded.
        if(newTarget == null) { Abort(); return; }
        _cachedTransform = target.transform;

        originalPosition = _cachedTransform.localPosition;
    }
    private Transform _cachedTransform;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        // Example: a start of (0,0,0), a target of (2,0,0) and a timeRate of 0.5 give (1,0,0).
        _cachedTransform.localPosition = Vector3.Lerp(originalPosition, targetPosition, timeRate);
        if(ngui) {
            ActionInterval.MarkAsChangedRecursive(target);
        }

    }

    #endregion


  }
}
