/*
 * A timed action that moves a target's world position in a straight line, from its position on
 * entry to a fixed point. OnEnter caches the transform and the start position. Each Update
 * interpolates by the time fraction, optionally marks the hierarchy changed for NGUI, and then
 * fires the onUpdate callback.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class MoveTo : ActionInterval  {
    public MoveTo (Vector3 position, float _duration, bool _ngui = false) : base(_duration)
    {
        targetPosition = position;
        ngui = _ngui;
    }

    private bool ngui;
    public Vector3 targetPosition { get; protected set; }
    public Vector3 originalPosition { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }
        _cachedTransform = target.transform;

        originalPosition = _cachedTransform.position;
    }
    private Transform _cachedTransform;

    /// <summary>
    /// Called after each position update and after any NGUI marking; null means no callback.
    /// </summary>
    public System.Action onUpdate;
    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        // Example: a start of (0,0,0), a target of (0,4,0) and a timeRate of 0.25 place the object
        // at (0,1,0).
        _cachedTransform.position = Vector3.Lerp(originalPosition, targetPosition, timeRate);
        if(ngui) {
            ActionInterval.MarkAsChangedRecursive(target);
        }
        if (onUpdate != null)
            onUpdate();

    }

    #endregion


  }
}
