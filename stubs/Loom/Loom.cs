// Stand-in for the Loom main-thread dispatcher (Loom): queued actions run on the next frame, in the Update of one hidden "Loom" object kept across scenes.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// QueueOnMainThread may be called from any thread; the actions run in order in the next Update
/// of the one Loom object (made on demand, kept across scene loads). An action queued while the
/// queue runs waits for the following frame. The object is made only from a thread that is not a
/// thread-pool worker; an action queued from a worker before any object exists waits for the
/// next call from the main thread.
/// </summary>
public class Loom : MonoBehaviour
{
    static readonly object gate = new object();
    static readonly List<Action> queued = new List<Action>();
    static Loom current;

    public static void QueueOnMainThread(Action action)
    {
        if (action == null) return;
        lock (gate) queued.Add(action);
        if (!Thread.CurrentThread.IsThreadPoolThread)
            EnsureRunner();
    }

    static void EnsureRunner()
    {
        if (current != null) return;
        current = FindObjectOfType<Loom>();
        if (current != null) return;
        var go = new GameObject("Loom");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        current = go.AddComponent<Loom>();
    }

    void Awake()
    {
        if (current == null) current = this;
    }

    /// <summary>The queue belongs to the running object: when it goes (engine reset), what waits is dropped.</summary>
    void OnDestroy()
    {
        if (!ReferenceEquals(current, this)) return;
        current = null;
        lock (gate) queued.Clear();
    }

    void Update()
    {
        if (current != this) return;
        Action[] toRun;
        lock (gate)
        {
            if (queued.Count == 0) return;
            toRun = queued.ToArray();
            queued.Clear();
        }
        foreach (Action action in toRun)
            action();
    }
}
