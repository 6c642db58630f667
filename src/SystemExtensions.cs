/*
 * General helpers used as extension methods. One group reads or writes a field or property by name
 * through reflection, or calls a non-public method by name. Another changes the case of camelCase
 * strings. The Invoke... methods run an action at most once per interval, per calendar day or per
 * aligned time slot, keyed by a string whose last timestamp GetTimeStamp stores. While
 * GetTimeStamp's clock is not synced they return false, and they can register a one-shot
 * "timeStampSync" listener that retries once the sync event fires.
 */
using System;
using Action = System.Action;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityHelpers;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SystemExtensions
{
	//usage:
	// int number = SomeMethod().GetValue<int>("number");
	public static T GetValue<T>(this object obj, string propertyName)
	{
		// GetField and GetProperty without binding flags find only public members.
		Type type = obj.GetType();
		FieldInfo field = type.GetField(propertyName);
		if (field != null)
		{
			object value = field.GetValue(obj);
			// A field value that is null or not a T falls through to a property of the same name,
			// and then to default(T).
			if (value is T)
			{
				return (T) value;
			}
		}
		PropertyInfo property = type.GetProperty(propertyName);
		if (property != null)
		{
			object value = property.GetValue(obj, null);
			if (value is T)
			{
				return (T) value;
			}
		}
		return default(T);
	}
	
	public static void SetValue<T>(this object obj, string propertyName, T value)
	{
		Type type = obj.GetType();
		// A field wins over a property of the same name; if neither exists the call silently does
		// nothing.
		FieldInfo field = type.GetField(propertyName);
		if (field != null)
		{
			field.SetValue(obj, value);
			return;
		}
		PropertyInfo property = type.GetProperty(propertyName);
		if (property != null)
		{
			property.SetValue(obj, value, null);
			return;
		}
	}

	//usage:
	//someObject.Invoke("MethodName", args);
	public static void Invoke(this object obj, string methodName, params object[] list)
	{
		// Only non-public instance methods are searched, so a public or static method of that name
		// is never called.
		MethodInfo mi = obj.GetType().GetMethod(methodName,
			BindingFlags.NonPublic | BindingFlags.Instance);
		if (mi != null) mi.Invoke(obj, new ArrayList(list).ToArray());
	}

	/// <summary>
	/// Converts string starting with Upper case, and splits each words with space, if its sentence case.
	/// </summary>
	/// <returns>The string separated by space.</returns>
	/// <param name="str">String.</param>
	public static string ToSentenceCase(this string str)
	{
		if (str.Length == 0) 
			return str;
		
		char[] arr = str.ToCharArray();
		arr[0] = char.ToUpper(str[0]);
		str = new string(arr);
		
		// "playerWeaponSwitch" becomes "PlayerWeaponSwitch", then each lower-upper pair is split
		// and lowered: "Player weapon switch". Runs of capitals such as "HTTP" have no such pair
		// and stay as they are.
		return Regex.Replace (str, @"[a-z][A-Z]", m => m.Value[0] + " " + char.ToLower(m.Value[1]));
	}

	/// <summary>
	/// Converts string starting with Upper case, and splits each first letter of the word, if its title case.
	/// </summary>
	/// <returns>The string separated by space.</returns>
	/// <param name="str">String.</param>
	public static string ToTitleCase(this string str)
	{
		if (str.Length == 0) 
			return str;
		
		char[] arr = str.ToCharArray();
		arr[0] = char.ToUpper(str[0]);
		str = new string(arr);
		
		// Same split but the capital is kept: "playerWeaponSwitch" gives "Player Weapon Switch".
		return Regex.Replace (str, @"[a-z][A-Z]", m => m.Value[0] + " " + m.Value[1]);
	}

    /// <summary>
    /// Check will return if actions can be evaluated in the given interval.
    /// </summary>
    /// <param name="key">The key string</param>
    /// <param name="oftenThan">TimeSpan of desired call frequency</param>
    /// <returns>Can action be performed</returns>
    public static bool CheckIfCanInvokeNoMoreOftenThan(string key, TimeSpan oftenThan, bool invokeFirstTime = true)
    {
        // Returns false while unsynced, whatever invokeFirstTime is.
        if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
        {
            return false;
        }

        DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
        DateTime oldTime = GetTimeStamp.GetTimeStampForKey(key);

        // default(DateTime) means no timestamp has been stored for this key. This method only
        // reads and never saves, so it keeps answering true until something else stores a
        // timestamp.
        if (oldTime == default(DateTime))
        {
            if (invokeFirstTime)
            {
                return true;
            }

            return false;
        }

        // The bound is inclusive: stored 10:00, interval one hour, now 11:00 gives a difference
        // equal to the span, CompareTo returns 0, and the result is true.
        if (now.Subtract(oldTime).CompareTo(oftenThan) >= 0)
        {
            return true;
        }

        return false;
    }

	/// <summary>
    /// Invokes the action only if there is the appropriate amount of time has passed since last invokation
    /// </summary>
    public static bool InvokeNoMoreOftenThan(this Action action, string key, TimeSpan oftenThan, bool registerEvent = false,
        bool invokeFirstTime = true)
    {
        if (action == null)
        {
            DDebug.LogError("action is null");
            return false;
        }

        if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
        {
            if (registerEvent)
            {
                EvtDelegate onEvent = null; // needed for methods that override/delete themselves
                onEvent = delegate {
                    // The retry passes registerEvent false, so it cannot queue another listener,
                    // and it uses the default invokeFirstTime of true. The Unregister below runs
                    // inside a dispatch, so Evt defers it until that dispatch ends.
                    InvokeNoMoreOftenThan(action, key, oftenThan, false);
                    Evt.Unregister("timeStampSync", onEvent);
                };
                Evt.Register("timeStampSync", onEvent);
            }
            return false;
        }
        DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
        DateTime oldTime = GetTimeStamp.GetTimeStampForKey(key);

        if (oldTime == default(DateTime))
        {
            // The time is saved even when invokeFirstTime is false, so the first call only starts
            // the interval and the action first runs a full interval later.
            GetTimeStamp.SaveTimeStampForKey(now, key);
            if (invokeFirstTime)
            {
                action.Invoke();
                return true;
            }
            return false;	
        }

        if (now.Subtract(oldTime).CompareTo(oftenThan) >= 0)
        {
            GetTimeStamp.SaveTimeStampForKey(now, key);
            action.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Invoke the action once in a day
    /// </summary>
    public static bool InvokeDaily(this Action action, string key, bool registerEvent = false, bool invokeFirstTime = true)
    {
        if (action == null)
        {
            DDebug.LogError("action is null");
            return false;
        }

        if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
        {
            if (registerEvent)
            {
                EvtDelegate onEvent = null; // needed for methods that override/delete themselves
                onEvent = delegate 
                {
                    // The retry uses the default registerEvent and invokeFirstTime values.
                    InvokeDaily(action, key);
                    Evt.Unregister("timeStampSync", onEvent);
                };
                Evt.Register("timeStampSync", onEvent);
            }
            return false;
        }
        DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
        DateTime oldTime = GetTimeStamp.GetTimeStampForKey(key);

        if (oldTime == default(DateTime))
        {
            GetTimeStamp.SaveTimeStampForKey(now, key);
            if (invokeFirstTime)
            {
                action.Invoke();
                return true;
            }
            return false;
        }

        // Only the day-of-year number is compared, so two timestamps with the same day number in
        // different years count as the same day.
        if (now.DayOfYear != oldTime.DayOfYear)
        {
            GetTimeStamp.SaveTimeStampForKey(now, key);
            action.Invoke();
            return true;
        }
        return false;
    }

    public static bool InvokeOnceInTimeSpan(this Action action, string key, TimeSpan timeSpan, TimeSpan startingOffset, bool registerEvent = false)
    {
        if (action == null)
        {
            DDebug.LogError("action is null");
            return false;
        }

        if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
        {
            if (registerEvent)
            {
                EvtDelegate onEvent = null; // needed for methods that override/delete themselves
                onEvent = delegate
                {
                    InvokeOnceInTimeSpan(action, key, timeSpan, startingOffset);
                    Evt.Unregister("timeStampSync", onEvent);
                };
                Evt.Register("timeStampSync", onEvent);
            }
            return false;
        }
        DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
        DateTime oldTime = GetTimeStamp.GetTimeStampForKey(key);

        // A first call saves an aligned stamp and always invokes.
        bool firstTimeInvoke = false;
        if (oldTime == default(DateTime))
        {
            firstTimeInvoke = true;
            // The stamp is now rounded down by GetTimeStamp.Floor to timeSpan and then moved by
            // startingOffset.
            var flooredStamp = GetTimeStamp.Floor(now, timeSpan);
            oldTime = flooredStamp.Add(startingOffset);
            GetTimeStamp.SaveTimeStampForKey(oldTime, key);
        }

        if (firstTimeInvoke || now.Subtract(oldTime).CompareTo(timeSpan) >= 0)
        {
            // The stored value is the aligned boundary plus the offset, not the exact current
            // time, so later slots stay aligned however late a call arrives.
            oldTime = GetTimeStamp.Floor(now, timeSpan).Add(startingOffset);
            GetTimeStamp.SaveTimeStampForKey(oldTime, key);
            action.Invoke();
            return true;
        }

        return false;
    }
}
