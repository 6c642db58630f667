// Stand-in for the Unity engine (UnityEngine): runs coroutines (nested enumerators, yield instructions) on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class CoroutineRunner
    {
        internal enum WaitKind { NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Operation }

        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public string methodName;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public bool done;
            public bool running;
            public WaitKind wait;
            public float until;
            public int yieldFrame;
            public Routine waitRoutine;
            public AsyncOperation waitOp;
        }

        private static readonly List<Routine> s_Routines = new List<Routine>();

        internal static void Clear()
        {
            foreach (Routine r in s_Routines) { r.done = true; r.stack.Clear(); }
            s_Routines.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e, string methodName)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" +
                               (owner.m_GameObject != null ? owner.m_GameObject.name : "?") + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, root = e, methodName = methodName };
            r.stack.Push(e);
            r.handle = new Coroutine { m_Routine = r };
            s_Routines.Add(r);
            Step(r);
            return r.handle;
        }

        private static void Finish(Routine r)
        {
            r.done = true;
            r.stack.Clear();
            s_Routines.Remove(r);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) return;
            foreach (Routine r in s_Routines.ToArray())
                if ((object)r.owner == (object)owner && ReferenceEquals(r.root, e)) Finish(r);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c == null || c.m_Routine == null) return;
            if ((object)c.m_Routine.owner == (object)owner) Finish(c.m_Routine);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Routine r in s_Routines.ToArray())
                if ((object)r.owner == (object)owner && r.methodName == methodName) Finish(r);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (s_Routines.Count == 0) return;
            foreach (Routine r in s_Routines.ToArray())
                if ((object)r.owner == (object)owner) Finish(r);
        }

        private static void Step(Routine r)
        {
            if (r.running) return;
            r.running = true;
            try { StepInner(r); }
            finally { r.running = false; }
        }

        private static void StepInner(Routine r)
        {
            // After 100000 turns of this loop without reaching a wait, the coroutine is logged and
            // stopped here. In Unity a coroutine that never waits keeps running inside that call,
            // and the frame never finishes.
            for (int guard = 0; guard < 100000; guard++)
            {
                if (r.done) return;
                if (r.owner.m_Destroyed) { Finish(r); return; }
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(r);
                    return;
                }
                if (r.done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                object y = top.Current;
                r.yieldFrame = Time.frameCount;
                if (y == null) { r.wait = WaitKind.NextFrame; return; }
                WaitForSeconds ws = y as WaitForSeconds;
                if (ws != null) { r.wait = WaitKind.Seconds; r.until = Time.time + ws.m_Seconds; return; }
                if (y is WaitForEndOfFrame) { r.wait = WaitKind.EndOfFrame; return; }
                if (y is WaitForFixedUpdate) { r.wait = WaitKind.FixedUpdate; return; }
                Coroutine c = y as Coroutine;
                if (c != null)
                {
                    if (c.m_Routine == null || c.m_Routine.done) continue;
                    r.wait = WaitKind.Routine;
                    r.waitRoutine = c.m_Routine;
                    return;
                }
                AsyncOperation op = y as AsyncOperation;
                if (op != null) { r.wait = WaitKind.Operation; r.waitOp = op; return; }
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.wait = WaitKind.NextFrame;
                return;
            }
            Debug.LogError("Coroutine ran 100000 steps without waiting; stopped.");
            Finish(r);
        }

        private static bool Ready(Routine r)
        {
            switch (r.wait)
            {
                case WaitKind.NextFrame: return Time.frameCount > r.yieldFrame;
                case WaitKind.Seconds: return Time.frameCount > r.yieldFrame && Time.time + 1e-5f >= r.until;
                case WaitKind.Routine: return r.waitRoutine == null || r.waitRoutine.done;
                case WaitKind.Operation: return r.waitOp == null || (r.waitOp.isDone && Time.frameCount > r.yieldFrame);
                default: return false;
            }
        }

        /// <summary>After Update: yield null, WaitForSeconds, nested Coroutine, AsyncOperation, CustomYieldInstruction.</summary>
        internal static void ProcessFrame()
        {
            if (s_Routines.Count == 0) return;
            foreach (Routine r in s_Routines.ToArray())
            {
                if (r.done || r.running) continue;
                if (r.owner.m_Destroyed) { Finish(r); continue; }
                if (!Ready(r)) continue;
                Step(r);
            }
        }

        internal static void ProcessEndOfFrame() { ProcessKind(WaitKind.EndOfFrame); }

        internal static void ProcessFixedUpdate() { ProcessKind(WaitKind.FixedUpdate); }

        private static void ProcessKind(WaitKind kind)
        {
            if (s_Routines.Count == 0) return;
            List<Routine> due = new List<Routine>();
            foreach (Routine r in s_Routines)
                if (!r.done && !r.running && r.wait == kind) due.Add(r);
            foreach (Routine r in due)
            {
                if (r.done || r.wait != kind) continue;
                if (r.owner.m_Destroyed) { Finish(r); continue; }
                Step(r);
            }
        }
    }
}
