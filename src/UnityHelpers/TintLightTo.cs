/*
 * A timed action that changes the color of the target's Light from its value on entry to a fixed
 * color. The Light is fetched on entry and on each update.
 */
using UnityEngine;
using System;
using UnityHelpers;

namespace UnityHelpers {
  public class TintLightTo : ActionInterval  {
    public TintLightTo (Color color, float _duration) : base(_duration)
    {
        targetColor = color;
    }
    public Color targetColor { get; protected set; }
    public Color originalColor { get; protected set; }

    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        if(newTarget == null) { Abort(); return; }

        // The target must carry a Light component, or this access throws.
        originalColor = target.GetComponent<Light>().color;
    }

    public override void Update (float timeRate)
    {
        base.Update (timeRate);

        if(target == null) { return; }

        // Example: black to white at a timeRate of 0.5 gives mid grey (0.5,0.5,0.5).
        target.GetComponent<Light>().color = Color.Lerp (originalColor, targetColor, timeRate);
    }

    #endregion


  }
}
