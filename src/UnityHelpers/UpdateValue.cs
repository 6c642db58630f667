/*
 * Feeds a float, interpolated between two values over the duration, to a caller-supplied setter.
 * It needs no target. Time can optionally be made independent of the global time scale by dividing
 * each dt by TimeScale.scale before it reaches the base clock.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class UpdateValue : ActionInterval  {
    public UpdateValue (float _from, float _to, float _duration, UpdateValueDelegate _del, bool timeScaleIndependent = false) : base(_duration)
    {
        toValue = _to;
        fromValue = _from;
        _set = _del;
        _timeScaleIndependent = timeScaleIndependent;
    }
    public float toValue { get; protected set; }
    public float fromValue { get; protected set; }
    public delegate void UpdateValueDelegate(float val);
    private bool _timeScaleIndependent;
    private UpdateValueDelegate _set;
    #region implemented abstract members of Action
    /// <summary>
    /// Unlike the transform actions, there is no null-target abort, since only the delegate is
    /// driven.
    /// </summary>
    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);
    }
    public override void Update (float timeRate)
    {
        base.Update (timeRate);
        // Example: from 0 to 100 at a timeRate of 0.3 passes 30 to the setter.
        _set(Mathf.Lerp(fromValue,toValue,timeRate));
    }
    public override void Step(float dt) {
      if(_timeScaleIndependent) {
        float ts = TimeScale.scale;
        // Example: a scale of 0.5 turns a 0.02 s step into 0.04 s. A zero scale yields a 0 step,
        // which avoids the division and leaves progress unchanged.
        base.Step(ts == 0 ? 0 : (dt/ts));
      } else { 
        base.Step(dt);
      }
    }
    #endregion
  }
}
