// Stand-in for LeanTween (LeanTween): starts tweens on GameObjects and runs them on engine time from a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTweenRunner runner;

    static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 to, float time)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTweenRunner>();
        }
        LTDescr d = new LTDescr();
        d.target = go;
        d.kind = kind;
        d.to = to;
        d.time = time;
        // The list has no cap in this stub, unlike LeanTween, whose fixed pool of tween slots logs
        // an error and refuses new tweens once it is full.
        tweens.Add(d);
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Move, to, time); }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(0f, to, 0f), time); }

    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.MoveLocalZ, new Vector3(0f, 0f, to), time); }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Rotate, to, time); }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.RotateLocal, to, time); }

    public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.RotateZ, new Vector3(0f, 0f, to), time); }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Scale, to, time); }

    public static LTDescr scaleY(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.ScaleY, new Vector3(0f, to, 0f), time); }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Value, new Vector3(to, 0f, 0f), time);
        d.from = new Vector3(from, 0f, 0f);
        d.onUpdateFloat = callOnUpdate;
        return d;
    }

    /// <summary>Calls callback after delayTime, unless the object is gone or its tweens were cancelled.</summary>
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr d = Add(gameObject, LTDescr.Kind.Call, Vector3.zero, delayTime);
        d.onComplete = callback;
        return d;
    }

    /// <summary>Stops every tween on the object; their completions are not called.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
            if (!d.done && (object)d.target == (object)gameObject) d.done = true;
    }

    internal static void Update(float dt)
    {
        LTDescr[] running = tweens.ToArray();
        foreach (LTDescr d in running)
        {
            if (d.done) continue;
            if (d.target == null) { d.done = true; continue; }
            if (d.paused) continue;
            if (d.delay > 0f)
            {
                d.delay -= dt;
                if (d.delay > 0f) continue;
            }
            if (!d.started)
            {
                d.started = true;
                Begin(d);
            }
            d.passed += dt;
            float t = d.time > 0f ? Mathf.Clamp01(d.passed / d.time) : 1f;
            Apply(d, d.Ease(t));
            if (t >= 1f && !d.done)
            {
                d.done = true;
                if (d.onComplete != null) d.onComplete();
            }
        }
        tweens.RemoveAll(x => x.done);
    }

    // The start values are taken when the tween starts (after its delay).
    static void Begin(LTDescr d)
    {
        Transform t = d.target.transform;
        switch (d.kind)
        {
            case LTDescr.Kind.Move: d.from = t.position; break;
            case LTDescr.Kind.MoveLocalY:
            case LTDescr.Kind.MoveLocalZ: d.from = t.localPosition; break;
            case LTDescr.Kind.Rotate: d.from = t.eulerAngles; d.to = Closest(d.from, d.to); break;
            case LTDescr.Kind.RotateLocal: d.from = t.localEulerAngles; d.to = Closest(d.from, d.to); break;
            case LTDescr.Kind.RotateZ: d.from = t.eulerAngles; break;
            case LTDescr.Kind.Scale:
            case LTDescr.Kind.ScaleY: d.from = t.localScale; break;
        }
    }

    // Each angle of 'to' moved by whole turns to lie within half a turn of 'from'.
    static Vector3 Closest(Vector3 from, Vector3 to)
    {
        return new Vector3(from.x + Mathf.DeltaAngle(from.x, to.x), from.y + Mathf.DeltaAngle(from.y, to.y), from.z + Mathf.DeltaAngle(from.z, to.z));
    }

    static void Apply(LTDescr d, float e)
    {
        Transform t = d.target.transform;
        Vector3 v;
        switch (d.kind)
        {
            case LTDescr.Kind.Move:
                v = d.from + (d.to - d.from) * e;
                t.position = v;
                if (d.onUpdateVector3 != null) d.onUpdateVector3(v);
                break;
            case LTDescr.Kind.MoveLocalY:
                v = t.localPosition;
                v.y = d.from.y + (d.to.y - d.from.y) * e;
                t.localPosition = v;
                break;
            case LTDescr.Kind.MoveLocalZ:
                v = t.localPosition;
                v.z = d.from.z + (d.to.z - d.from.z) * e;
                t.localPosition = v;
                break;
            case LTDescr.Kind.Rotate:
                v = d.from + (d.to - d.from) * e;
                t.eulerAngles = v;
                if (d.onUpdateVector3 != null) d.onUpdateVector3(v);
                break;
            case LTDescr.Kind.RotateLocal:
                v = d.from + (d.to - d.from) * e;
                t.localEulerAngles = v;
                if (d.onUpdateVector3 != null) d.onUpdateVector3(v);
                break;
            case LTDescr.Kind.RotateZ:
                v = t.eulerAngles;
                v.z = d.from.z + (d.to.z - d.from.z) * e;
                t.eulerAngles = v;
                break;
            case LTDescr.Kind.Scale:
                v = d.from + (d.to - d.from) * e;
                t.localScale = v;
                if (d.onUpdateVector3 != null) d.onUpdateVector3(v);
                break;
            case LTDescr.Kind.ScaleY:
                v = t.localScale;
                v.y = d.from.y + (d.to.y - d.from.y) * e;
                t.localScale = v;
                break;
            case LTDescr.Kind.Value:
                if (d.onUpdateFloat != null) d.onUpdateFloat(d.from.x + (d.to.x - d.from.x) * e);
                break;
        }
    }
}

/// <summary>The hidden object's component that advances LeanTween's tweens each frame.</summary>
internal sealed class LeanTweenRunner : MonoBehaviour
{
    void Update()
    {
        // Scaled frame time is always used here; LeanTween can also run a tween on unscaled time
        // when asked (setIgnoreTimeScale).
        LeanTween.Update(Time.deltaTime);
    }
}
