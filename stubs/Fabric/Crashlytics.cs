// Stand-in for Fabric Crashlytics for Unity (Fabric.Crashlytics.Crashlytics): records the calls, sends nothing, crashes nothing.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    /// <summary>Every call is appended to Recorded as text, e.g. "SetKeyValue(Coins, 100)".</summary>
    public class Crashlytics
    {
        /// <summary>The calls made in this run, oldest first.</summary>
        public static readonly List<string> Recorded = new List<string>();

        public static void Log(string message) { Record("Log(" + message + ")"); }
        public static void SetKeyValue(string key, string value) { Record("SetKeyValue(" + key + ", " + value + ")"); }
        public static void SetUserIdentifier(string identifier) { Record("SetUserIdentifier(" + identifier + ")"); }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Record("RecordCustomException(" + name + ", " + reason + ")");
        }

        /// <summary>Recorded only: the caller goes on (PopupLoader quits the application next).</summary>
        public static void Crash() { Record("Crash()"); }

        static void Record(string call)
        {
            lock (Recorded) Recorded.Add(call);
        }
    }
}
