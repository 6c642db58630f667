/*
 * A timed action that rotates the target along the shortest arc between two quaternions, using
 * spherical interpolation. A flag fixed at construction picks local or world rotation, and that
 * same space is used both for the start captured on entry and for every update.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class RotateQuaternionSpherically : ActionInterval  {
    public RotateQuaternionSpherically (Quaternion rotation, float _duration, bool _local = false) : base(_duration)
    {
        targetRotation = rotation;
        local = _local;
    }
    public Quaternion targetRotation { get; protected set; }
    public Quaternion originalRotation { get; protected set; }
    private bool local;

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }
        _cachedTransform = target.transform;

        // The start must be read in the same space it is written back in, or the first update
        // would jump.
        originalRotation = local ? _cachedTransform.localRotation : _cachedTransform.rotation;
    }
    private Transform _cachedTransform;

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }
        // Example: at a timeRate of 0.5 the rotation sits halfway along the arc from the start
        // orientation to the target.
        if(local)
            _cachedTransform.localRotation = Quaternion.Slerp (originalRotation, targetRotation, timeRate);
        else
            _cachedTransform.rotation = Quaternion.Slerp (originalRotation, targetRotation, timeRate);
    }

    #endregion


  }
}
