/*
 * Keeps a clock synchronized with a server: Refresh resets to local time, then requests a Unix
 * timestamp in seconds from the URL in a Resources config and, on success, stores the server time
 * along with the local time it arrived. While synchronized, Now adds local elapsed time to that
 * server value. A slow network error or unparsable reply retries after one second through
 * RefreshOnFail. Static helpers persist DateTimes per key and floor, ceil or round a DateTime to
 * an interval.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Diagnostics;


using UnityHelpers;

[System.Serializable]
public class GetTimeStampConfig : ScriptableObject
{
    [SerializeField]
    public string url = string.Empty;
}

public class GetTimeStamp : MonoSingleton<GetTimeStamp>
{
    public static string configPath = "GetTimeStampConfig";

    private bool isSynnchronized;
    private bool synchronizeInProgress;
    private DateTime timeStamp = System.DateTime.Now;
    private DateTime localTimeStamp = System.DateTime.Now;

    private GetTimeStampConfig config;

    private Stopwatch stopWatch;

    private long _timestamp = -1;

    public bool IsSync
    {
        get {
            return this.isSynnchronized; }
    }

    public DateTime TimeStamp
    {
        get
        {
            return this.timeStamp;
        }
    }

    public long RawTimeStamp
    {
        get
        {
            return this._timestamp;
        }
    }

    public DateTime Now
    {
        get
        {
            // For example, a server time of 12:00:00 received when the local clock read 08:00:00
            // gives 12:00:05 once the local clock reads 08:00:05.
            return this.isSynnchronized ? this.timeStamp.Add(System.DateTime.Now.Subtract(this.localTimeStamp)) : this.timeStamp;
        }
    }

    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        // The epoch is built with unspecified kind, which ToLocalTime treats as UTC before
        // converting to the device's zone.
        dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public void Refresh()
    {
        if (this.synchronizeInProgress == true)
        {
            return;
        }

        // SyncLocalTime must run first because it clears isSynnchronized, and SyncServerTime only
        // sends a request while that flag is false.
        this.SyncLocalTime();
        this.SyncServerTime();
    }

    public static void SaveTimeStampForKey(DateTime timeStamp, string key)
    {
        Galnovia.PersistentData.SetString("_ts_" + key, timeStamp.ToBinary().ToString(), true);
        Galnovia.PersistentData.Save();
    }

    public static DateTime GetTimeStampForKey(string key)
    {
        string s = Galnovia.PersistentData.GetString("_ts_" + key, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
        if (string.IsNullOrEmpty(s))
        {
            return new DateTime();
        }
        return DateTime.FromBinary(Int64.Parse(s));
    }

    public static DateTime Floor(DateTime dateTime, TimeSpan interval)
    {
        // With a 10-tick interval, 23 ticks becomes 20; a value already on a boundary is
        // unchanged.
        return dateTime.AddTicks(-(dateTime.Ticks % interval.Ticks));
    }

    public static DateTime Ceiling(DateTime dateTime, TimeSpan interval)
    {
        // With a 10-tick interval, 23 ticks becomes 30; a value already on a boundary such as 20
        // moves up a full interval to 30.
        return dateTime.AddTicks(interval.Ticks - (dateTime.Ticks % interval.Ticks));
    }

    public static DateTime Round(DateTime dateTime, TimeSpan interval)
    {
        // Half the interval rounded up: for 10 ticks it is 5, so 23 ticks gives 5 - (28 % 10) = -3
        // and becomes 20, while 25 gives 5 - 0 and becomes 30.
        long halfIntervalTicks = ((interval.Ticks + 1) >> 1);
        return dateTime.AddTicks(halfIntervalTicks - ((dateTime.Ticks + halfIntervalTicks) % interval.Ticks));
    }

    public override void Init()
    {
        this.config = Resources.Load(configPath) as GetTimeStampConfig;
        // The config is loaded before Refresh because SyncServerTime reads config.url.
        this.Refresh();

        DontDestroyOnLoad(this.gameObject);
    }

    void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            this.Refresh();
        }
    }

    void SyncLocalTime()
    {
        this.timeStamp = System.DateTime.Now;
        this.localTimeStamp = System.DateTime.Now;
        this.isSynnchronized = false;
    }

    void SyncServerTime()
    {
        if (this.isSynnchronized == false && this.synchronizeInProgress == false)
        {
            this.stopWatch = new Stopwatch();
            stopWatch.Start();
            this.synchronizeInProgress = true;
            this.GET(this.config.url);
        }
    }

    void HandleServerTimeStamp(DateTime newTimeStamp, long unixTimeStampL)
    {
        _timestamp = unixTimeStampL;

        this.synchronizeInProgress = false;
        this.timeStamp = newTimeStamp;
        this.localTimeStamp = System.DateTime.Now;
        this.isSynnchronized = true;

        // For daily challenge
        DailyChallengeController.serverTimestamp = unixTimeStampL;
        // Dispatched only after all fields are updated, so listeners that read Now or RawTimeStamp
        // already see the server value.
        Evt.Dispatch("timeStampSync");
    }

    void GET(string url)
    {
        StartCoroutine(this.WaitForRequest(new WWW(url)));
    }

    IEnumerator WaitForRequest(WWW www)
    {
        yield return www;

		stopWatch.Stop();

		// A network error takes this path only once at least 3000 ms have passed; a quicker error
		// falls to the parse branch, where non-numeric text also leads to a retry.
		if (www.error != null && stopWatch.ElapsedMilliseconds >= 3000f) {
			yield return new WaitForSeconds(1);
			RefreshOnFail();
		} else {
			long unixTimeStampL;
	        bool success = Int64.TryParse(www.text, out unixTimeStampL);
			if (success)
	        {
	            DateTime newTimeStamp = GetTimeStamp.UnixTimeStampToDateTime(unixTimeStampL);
	            HandleServerTimeStamp(newTimeStamp, unixTimeStampL);
	        }
	        else
	        {
	            yield return new WaitForSeconds(1); // Wait for x seconds then request new date from the server
	            RefreshOnFail();
	        }
		}
    }

    void RefreshOnFail()
    {
        // The progress flag has to be cleared first, otherwise Refresh would return at once.
        this.synchronizeInProgress = false;
        this.Refresh();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
