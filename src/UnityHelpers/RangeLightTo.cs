/*
 * A timed action that changes the range of the target's Light from its value on entry to a fixed
 * value. The Light component is looked up again on each entry and each update.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class RangeLightTo : ActionInterval  {
    public RangeLightTo (float range, float _duration) : base(_duration)
    {
        targetRange = range;
    }

    public float targetRange { get; protected set; }
    public float originalRange { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }

        // The target must carry a Light component, or this access throws.
        originalRange = target.GetComponent<Light>().range;
    }

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        // Example: ranges from 2 to 10 at a timeRate of 0.25 give 4.
        target.GetComponent<Light>().range = Mathf.Lerp (originalRange, targetRange, timeRate);
    }

    #endregion


  }
}
