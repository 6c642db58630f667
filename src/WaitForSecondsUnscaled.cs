/*
 * A coroutine wait measured in real time since startup, so Time.timeScale does not affect it.
 */
using UnityEngine;

public class WaitForSecondsUnscaled : CustomYieldInstruction {

    private float startTime    = Time.realtimeSinceStartup;
    private float endTime;
    public override bool keepWaiting
    {
        get { return endTime >= Time.realtimeSinceStartup; }
    }

    public WaitForSecondsUnscaled(float duration)
    {
        this.endTime = Time.realtimeSinceStartup + duration;
    }
}
