/*
 * A timed action that adds a fixed Euler rotation to the angles the target had on entry. The
 * amount added grows linearly with the time fraction.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class RotateBy : ActionInterval  {
    public RotateBy (Vector3 rotation, float _duration) : base(_duration)
    {
        totalRotation = rotation;
    }
    public Vector3 totalRotation { get; protected set; }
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
        // The pause flag is only consulted when the PlayerManager singleton exists. In scenes
        // without one, the rotation runs unconditionally, as in the else branch.
        if (MonoSingleton<PlayerManager>.exists)
        {
            var m = MonoSingleton<PlayerManager>.instance;
            if (!m.paused)
            {
                base.Update(timeRate);

                if (target == null) { return; }
                // Example: original (0,90,0), total (0,180,0) and a timeRate of 0.5 give
                // (0,180,0).
                _cachedTransform.eulerAngles = originalRotation + (totalRotation * timeRate);
            }
        }
        else
        {
            base.Update(timeRate);

            if (target == null) { return; }
            _cachedTransform.eulerAngles = originalRotation + (totalRotation * timeRate);
        }
    }

    #endregion


  }
}
