// Stand-in for Google Analytics for Unity (GoogleAnalyticsV4, EventHitBuilder): records the calls (printed to the log), sends nothing.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The tracker component. instance is the first one that woke (null until the scene has one).
/// Every call is appended to Recorded as text, e.g. "LogScreen(MainMenu)"; nothing is sent.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance = null;

    /// <summary>The calls made on any tracker in this run, oldest first.</summary>
    public static readonly List<string> Recorded = new List<string>();

    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    public void LogScreen(string title)
    {
        Record("LogScreen(" + title + ")");
    }

    public void LogEvent(EventHitBuilder builder)
    {
        Record("LogEvent(" + (builder == null ? "null" : builder.ToString()) + ")");
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Record("LogTransaction(" + transID + ", " + affiliation + ", " + revenue.ToString(CultureInfo.InvariantCulture) + ", "
            + tax.ToString(CultureInfo.InvariantCulture) + ", " + shipping.ToString(CultureInfo.InvariantCulture) + ", " + currencyCode + ")");
    }

    public void SetUserIDOverride(string userID)
    {
        Record("SetUserIDOverride(" + userID + ")");
    }

    static void Record(string call)
    {
        lock (Recorded) Recorded.Add(call);
        Debug.Log("[GoogleAnalytics] " + call);
    }
}

/// <summary>Collects an event's fields; LogEvent records them.</summary>
public class EventHitBuilder
{
    string eventCategory = string.Empty;
    string eventAction = string.Empty;
    string eventLabel = string.Empty;
    long eventValue;

    public EventHitBuilder SetEventCategory(string eventCategory) { this.eventCategory = eventCategory; return this; }
    public EventHitBuilder SetEventAction(string eventAction) { this.eventAction = eventAction; return this; }
    public EventHitBuilder SetEventLabel(string eventLabel) { this.eventLabel = eventLabel; return this; }
    public EventHitBuilder SetEventValue(long eventValue) { this.eventValue = eventValue; return this; }

    public override string ToString()
    {
        return eventCategory + ", " + eventAction + ", " + eventLabel + ", " + eventValue.ToString(CultureInfo.InvariantCulture);
    }
}
