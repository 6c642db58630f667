/*
 * A timed action that interpolates the target's local Euler angles, from their value on entry to
 * fixed target angles.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class RotateLocalTo : ActionInterval  {
    public RotateLocalTo (Vector3 rotation, float _duration) : base(_duration)
    {
        targetRotation = rotation;
    }
    public Vector3 targetRotation { get; protected set; }
    public Vector3 originalRotation { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }
        _cachedTransform = target.transform;

        originalRotation = _cachedTransform.localEulerAngles;
    }
    private Transform _cachedTransform;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }
        // Each Euler component is interpolated separately, with no wrap-around. For example, 350
        // to 10 at a timeRate of 0.5 yields 180 rather than 0.
        _cachedTransform.localEulerAngles = Vector3.Lerp (originalRotation, targetRotation, timeRate);
    }

    #endregion


  }
}
