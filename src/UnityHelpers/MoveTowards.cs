/*
 * A timed action that moves a target toward another Transform that may itself be moving. The
 * destination is recomputed on every update from the followed transform's current position plus a
 * fixed offset, pulled back 0.4 units along the mover's own forward axis. While the PlayerManager
 * singleton reports paused, the update is skipped entirely.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class MoveTowards : ActionInterval  {
    public MoveTowards (Transform target, float _duration, Vector3 offset) : base(_duration)
    {
        moveTarget = target;
        // The stand-off distance, measured along the mover's forward direction, that the mover
        // stops short of the destination.
        forwardOffset = 0.4f;
        positionOffset = offset;
    }
    public Transform moveTarget { get; protected set; }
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
    private float forwardOffset;
    private Vector3 positionOffset;
    public override void Update (float timeRate)
    {
        var m = MonoSingleton<PlayerManager>.instance;
        if (!m.paused)
        {
            base.Update(timeRate);

            if(target == null) { return; }
            
            // The step is taken from the recorded start, not from the current position. Example:
            // start (0,0,0), followed transform at (10,0,0), zero offset and forward (1,0,0) give
            // a destination of (9.6,0,0). At a timeRate of 0.5 the object sits at (4.8,0,0).
            _cachedTransform.position = originalPosition + (moveTarget.position + positionOffset - _cachedTransform.forward * forwardOffset - originalPosition) * timeRate;
        }
    }

    #endregion


  }
}
