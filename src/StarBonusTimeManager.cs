/*
 * Tracks the star bonus cooldown as stored absolute end times, one on the server clock and one on
 * the local clock, both read from DailyChallengeController. The server end time is used only when
 * its key exists and the clocks are synced; otherwise the local one is used. Remaining time is end
 * time minus now. ResetTimer writes new end times, and each stored value is cached in a static
 * field after its first read.
 */
using UnityEngine;
using Galnovia;

public class StarBonusTimeManager : MonoBehaviour {
    public const string SERVER_TIMESTAMP_KEY = "StarBonusTimer.ServerTimestamp";
    public const string LOCAL_TIMESTAMP_KEY = "StarBonusTimer.LocalTimestamp";
    public const string SERVER_TIMESTAMP_STARCOLLECT_KEY = "StarBonusTimer.ServerTimestampStarCollect";
    public const string LOCAL_TIMESTAMP_STARCOLLECT_KEY = "StarBonusTimer.LocalTimestampStarCollect";

    public static int TimeUntilNextBonus {
        get {
            if(UseServerTimeStamp) {
                // Clamped to 0..TimeToNextStarBonus; with a 3600 s cooldown, an end time 5000 s
                // away reads as 3600.
                return Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.serverTime), 0, UserPreferences.TimeToNextStarBonus);
            }

            return Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.localTime), 0, UserPreferences.TimeToNextStarBonus);
        }
    }

    public static int TimeUntilNextBonusUnclamped {
        get {
            // Returns 0 without touching ActiveTimestamp when no local end time exists, so reading
            // it does not start a timer.
            if(!UseServerTimeStamp && !PersistentData.HasKey(LOCAL_TIMESTAMP_KEY)) {
                return 0;
            }

            if(UseServerTimeStamp) {
                return (int)(ActiveTimestamp - DailyChallengeController.serverTime);
            }
            return (int)(ActiveTimestamp - DailyChallengeController.localTime);
        }
    }

    static long ActiveTimestamp {
        get {
            if(UseServerTimeStamp) {
                return ServerTimestamp;
            }

            if(PersistentData.HasKey(LOCAL_TIMESTAMP_KEY)) {
                return LocalTimestamp;
            }

            // With no stored end time, a full cooldown starts now. ResetTimer's read of
            // TimeUntilNextBonusUnclamped returns 0 in this state, so it stores now plus
            // TimeToNextStarBonus without coming back here.
            ResetTimer();
            if(DailyChallengeController.isSync)
                return DailyChallengeController.serverTime + UserPreferences.TimeToNextStarBonus;
            return DailyChallengeController.localTime + UserPreferences.TimeToNextStarBonus;
        }
    }

    static bool UseServerTimeStamp {
        get { return PersistentData.HasKey(SERVER_TIMESTAMP_KEY) && DailyChallengeController.isSync; }
    }

    static bool UseServerTimeStampStarCollect {
        get { return PersistentData.HasKey(SERVER_TIMESTAMP_STARCOLLECT_KEY) && DailyChallengeController.isSync; }
    }

    /// <summary>
    /// -1 marks a value not yet read; a missing key is read with the default long.MaxValue.
    /// </summary>
    static long _cachedServerTimestamp = -1;
    static long _cachedServerTimestampStarCollect = -1;
    static long _cachedLocalTimestamp = -1;
    static long _cachedLocalTimestampStarCollect = -1;

    static long ServerTimestamp {
        get {
            if(_cachedServerTimestamp < 0) _cachedServerTimestamp = PersistentData.GetLong(SERVER_TIMESTAMP_KEY, long.MaxValue);
            return _cachedServerTimestamp;
        }
        set {
            PersistentData.SetLong(SERVER_TIMESTAMP_KEY, value);
            _cachedServerTimestamp = value;
        }
    }

    static long ServerTimestampStarCollect {
        get {
            if(_cachedServerTimestampStarCollect < 0) _cachedServerTimestampStarCollect = PersistentData.GetLong(SERVER_TIMESTAMP_STARCOLLECT_KEY, long.MaxValue);
            return _cachedServerTimestampStarCollect;
        }
        set {
            PersistentData.SetLong(SERVER_TIMESTAMP_STARCOLLECT_KEY, value);
            _cachedServerTimestampStarCollect = value;
        }
    }

    static long LocalTimestamp {
        get {
            if(_cachedLocalTimestamp < 0) _cachedLocalTimestamp = PersistentData.GetLong(LOCAL_TIMESTAMP_KEY, long.MaxValue);
            return _cachedLocalTimestamp;
        }
        set {
            PersistentData.SetLong(LOCAL_TIMESTAMP_KEY, value);
            _cachedLocalTimestamp = value;
        }
    }

    static long LocalTimestampStarCollect {
        get {
            if(_cachedLocalTimestampStarCollect < 0) _cachedLocalTimestampStarCollect = PersistentData.GetLong(LOCAL_TIMESTAMP_STARCOLLECT_KEY, long.MaxValue);
            return _cachedLocalTimestampStarCollect;
        }
        set {
            PersistentData.SetLong(LOCAL_TIMESTAMP_STARCOLLECT_KEY, value);
            _cachedLocalTimestampStarCollect = value;
        }
    }

    public static void ResetTimer() {
        int timeUntilNextBonusMaxValue = UserPreferences.TimeToNextStarBonus;
        // Overdue time is carried into the new cooldown, up to one full period. With a 3600 s
        // cooldown, 600 s overdue (-600) gives 3000 s, 5000 s overdue is limited to -3600 and
        // gives 0, and 200 s still left gives 3800.
        ResetTimer(timeUntilNextBonusMaxValue + Mathf.Max(TimeUntilNextBonusUnclamped, -timeUntilNextBonusMaxValue));
    }

    public static void ResetTimer(int timeUntilNextBonus) {

        if(DailyChallengeController.isSync) {
            ServerTimestamp = DailyChallengeController.serverTime + timeUntilNextBonus;
            LocalTimestamp = DailyChallengeController.localTime + timeUntilNextBonus;
        }
        else {
            // When unsynced, the server end time is removed and its cache cleared, so
            // UseServerTimeStamp stays false until a synced reset writes it again.
            PersistentData.DeleteKey(SERVER_TIMESTAMP_KEY);
            _cachedServerTimestamp = -1;
            LocalTimestamp = DailyChallengeController.localTime + timeUntilNextBonus;
        }
    }
}
