// Stand-in for the Firebase SDK (Firebase.Analytics): records the calls (printed to the log), sends nothing.
using System.Globalization;
using System.Text;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Names and values are not checked: an event name that the SDK would reject for its length
        /// or characters is printed like any other.
        /// </summary>
        public static void LogEvent(string name)
        {
            Record("LogEvent", name);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Record("LogEvent", name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            Record("LogEvent", name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            Record("LogEvent", name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            Record("LogEvent", name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Record("LogEvent", name, parameters);
        }

        public static void SetUserId(string userId)
        {
            Record("SetUserId", userId);
        }

        public static void SetUserProperty(string name, string property)
        {
            Record("SetUserProperty", name, new Parameter("value", property));
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Record("SetCurrentScreen", screenName, new Parameter("screenClass", screenClass));
        }

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            // Only printed: later calls are still printed too, while the SDK stops collecting once
            // collection is disabled.
            Record("SetAnalyticsCollectionEnabled", enabled ? "true" : "false");
        }

        private static void Record(string call, string name, params Parameter[] parameters)
        {
            var sb = new StringBuilder("[FirebaseAnalytics] ").Append(call).Append(' ').Append(name);
            if (parameters != null)
                foreach (var p in parameters)
                    if (p != null)
                        sb.Append(' ').Append(p.Name).Append('=').Append(System.Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            UnityEngine.Debug.Log(sb.ToString());
        }
    }

    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        internal string Name { get; private set; }
        internal object Value { get; private set; }
    }
}
