/*
 * A timed action that interpolates the target's world Euler angles, from their value on entry to
 * fixed target angles.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class RotateTo : ActionInterval  {
    public RotateTo (Vector3 rotation, float _duration) : base(_duration)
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

        originalRotation = _cachedTransform.eulerAngles;
    }
    private Transform _cachedTransform;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }
        // The components are interpolated linearly without wrap-around. For example, 0 to 270 at a
        // timeRate of 0.5 gives 135, turning the long way.
        _cachedTransform.eulerAngles = Vector3.Lerp (originalRotation, targetRotation, timeRate);
    }

    #endregion


  }
}
