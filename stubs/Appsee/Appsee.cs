// Stand-in for the Appsee Unity plugin (Appsee): records the calls (printed to the log), sends nothing.
using System.Collections.Generic;
using System.Linq;

/// <summary>Every call is appended to Recorded as text, e.g. "StartScreen(MainMenu)".</summary>
public class Appsee
{
    /// <summary>The calls made in this run, oldest first.</summary>
    public static readonly List<string> Recorded = new List<string>();

    public static void SetUserID(string userID) { Record("SetUserID(" + userID + ")"); }
    public static void StartScreen(string screenName) { Record("StartScreen(" + screenName + ")"); }
    public static void AddEvent(string eventName) { Record("AddEvent(" + eventName + ")"); }

    public static void AddEvent(string eventName, Dictionary<string, object> properties)
    {
        string props = properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        Record("AddEvent(" + eventName + ", {" + props + "})");
    }

    static void Record(string call)
    {
        lock (Recorded) Recorded.Add(call);
        UnityEngine.Debug.Log("[Appsee] " + call);
    }
}
