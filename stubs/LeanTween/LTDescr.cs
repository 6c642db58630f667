// Stand-in for LeanTween (LTDescr): one running tween — target, values, easing, delay, callbacks, pause and cancel.
using System;
using UnityEngine;

public class LTDescr
{
    internal enum Kind { Move, MoveLocalY, MoveLocalZ, Rotate, RotateLocal, RotateZ, Scale, ScaleY, Value, Call }

    public LeanTweenType tweenType = LeanTweenType.linear;
    public Action onComplete;
    public Action<Vector3> onUpdateVector3;
    internal Action<float> onUpdateFloat;

    internal GameObject target;
    internal Kind kind;
    internal Vector3 from;
    internal Vector3 to;
    internal float time;
    internal float passed;
    internal float delay;
    internal bool started;
    internal bool paused;
    internal bool done;

    public LTDescr setEase(LeanTweenType easeType)
    {
        tweenType = easeType;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    /// <summary>Stops the tween where it is; its completion is not called.</summary>
    public LTDescr cancel()
    {
        done = true;
        return this;
    }

    public LTDescr pause()
    {
        paused = true;
        return this;
    }

    public LTDescr resume()
    {
        paused = false;
        return this;
    }

    /// <summary>Eased progress (0 to 1) for linear progress t.</summary>
    internal float Ease(float t)
    {
        switch (tweenType)
        {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case LeanTweenType.punch:
                // A jolt past the target that swings back and settles on it.
                return 1f - Mathf.Cos(t * Mathf.PI * 3.5f) * (1f - t) * (1f - t);
            default: return t;
        }
    }
}
