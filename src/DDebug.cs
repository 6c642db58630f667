/*
 * Tags log messages and stamps errors and exceptions with a build time decoded from the executing
 * assembly's version. Errors reach the Unity console, and the tag-only LogError also writes to the
 * Crashlytics log.
 */
using UnityEngine;
using System;
using System.Reflection;
using Fabric.Crashlytics;

public static class DDebug
{    
    const int bufferCapacity = 100000;

    const bool logsEnabled = false;
    const bool logAll = true;

    static LogTags[] enabledTags = {
        LogTags.firebase,
        LogTags.firebaseDb
	};

    public static void Log(object message, LogTags tag = LogTags.defaultTag)
    {
    }
    public static void LogWarning(object message, LogTags tag = LogTags.defaultTag)
    {
    }
    public static void LogWarning(object message, UnityEngine.Object context, LogTags tag = LogTags.defaultTag)
    {
    }
    public static void LogError(object message, LogTags tag = LogTags.defaultTag)
    {
        string s = tag + ": " + message.ToString();
        Debug.LogError(s);
        Crashlytics.Log(s);
    }
    public static void LogError(object message, UnityEngine.Object context, LogTags tag = LogTags.defaultTag)
    {
        // Appends the build time and passes the context object to the console, but unlike the
        // overload above it writes nothing to Crashlytics.
        string log = tag + ": " + message.ToString() + " Build(" + GetBuildDate() + ")";
        Debug.LogError(log, context);
    }
    public static void LogException(Exception exception)
    {
        // A new plain Exception carrying only the message and build time is logged, so the
        // original exception's type and stack trace are not part of the entry.
        exception = new Exception(exception.Message + " Build(" + GetBuildDate() + ")");
        Debug.LogException(exception);
    }

    public static string GetBuildDate()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        DateTime startDate = new DateTime(2000, 1, 1);
        // Build counts days and Revision counts two-second steps, so Build 7000 with Revision
        // 21600 gives 7000 days plus 43200 s, which is noon of that day.
        TimeSpan timeSpan = new TimeSpan(version.Build, 0, 0, version.Revision * 2);

        System.DateTime dateTime = startDate.Add(timeSpan);
        // Fields are not zero-padded, so minute 5 prints as '5'.
        return dateTime.Day + "." + dateTime.Month + "." + dateTime.Year + " " + dateTime.Hour + ":" + dateTime.Minute;
    }

    public static DateTime GetBuildDateAsDateTime()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        DateTime startDate = new DateTime(2000, 1, 1);
        TimeSpan timeSpan = new TimeSpan(version.Build, 0, 0, version.Revision * 2);

        System.DateTime dateTime = startDate.Add(timeSpan);

        return dateTime;
    }

    public static Int32 GetSecondsFrom1970ToBuildDate()
    {
        // Whole seconds from the 1970 epoch to the build time, narrowed to a 32-bit integer.
        return (Int32)(GetBuildDateAsDateTime().Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
    }

}
