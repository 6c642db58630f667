// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject and AndroidJavaClass, recording the calls; no Java runs here.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every call is appended to Recorded as text, e.g.
    /// "com.example.Manager.CallStatic(ScheduleLocalNotification, title, text, 60)". Nothing is called.
    /// </summary>
    public class AndroidJavaObject
    {
        /// <summary>The calls made in this run, oldest first.</summary>
        public static readonly List<string> Recorded = new List<string>();

        readonly string className;

        protected AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            string shown = args == null || args.Length == 0 ? "" : ", " + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
            lock (Recorded) Recorded.Add(className + ".CallStatic(" + methodName + shown + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
