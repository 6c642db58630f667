// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>
        /// Inspector-set persistent calls are not kept, so the count is fixed at 0 and the two
        /// getters below give null; Unity reports the serialized calls.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        public string GetPersistentMethodName(int index) { return null; }
        public Object GetPersistentTarget(int index) { return null; }

        public void RemoveAllListeners() { m_Listeners.Clear(); }

        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }

        protected void Remove(Delegate d)
        {
            // Only the last matching entry goes, so a listener added twice stays once; Unity
            // removes every matching call.
            int i = m_Listeners.LastIndexOf(d);
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        protected Delegate[] Snapshot() { return m_Listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3); }
    }
}
