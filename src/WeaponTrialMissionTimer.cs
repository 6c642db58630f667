/*
 * Tracks when the next weapon trial mission becomes available as a stored deadline, kept against
 * both server time and local time. ResetTimer writes deadline = now + duration. It stores the
 * server deadline only when DailyChallengeController is in sync and deletes it otherwise, and it
 * caches the server value in a static field. TimeUntilNextMission uses the server deadline when
 * that deadline exists and sync is on, otherwise the local one, and returns the remaining seconds
 * clamped to 0..WeaponTrialTimeToNextMission.
 */
using UnityEngine;
using UnityHelpers;
using Galnovia;

public class WeaponTrialMissionTimer : MonoBehaviour
{
    public const string SERVER_TIMESTAMP_KEY = "WeaponTrialMissionTimer.ServerTimestamp";
    public const string LOCAL_TIMESTAMP_KEY = "WeaponTrialMissionTimer.LocalTimestamp";
    public const int timeToFirstMission = 900;    //seconds

    /// <summary>
    /// -1 marks the cache as empty; the next read of ServerTimestamp refills it from storage.
    /// </summary>
    private static long _cachedServerTimestamp = -1;

    public static long TimeUntilNextMission
    {
        get
        {
            // For example, deadline 1000, now 700 and a 600 s limit give 300; now 1200 gives 0,
            // and a deadline further off than the limit is capped at the limit.
            return UseServerTimeStamp ? Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.serverTime), 0, UserPreferences.WeaponTrialTimeToNextMission) :
                Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.localTime), 0, UserPreferences.WeaponTrialTimeToNextMission);
        }
    }

    private static long ActiveTimestamp
    {
        get
        {
            if (UseServerTimeStamp)
            {
                return ServerTimestamp;
            }
            else
            {
                if (PersistentData.HasKey(LOCAL_TIMESTAMP_KEY))
                {                    
                    return LocalTimestamp;
                }
                else
                {
                    // With no local deadline, one is stored now using
                    // WeaponTrialTimeToFirstMission.
                    ResetTimer(UserPreferences.WeaponTrialTimeToFirstMission);
                    return DailyChallengeController.isSync ? DailyChallengeController.serverTime + UserPreferences.WeaponTrialTimeToNextMission : DailyChallengeController.localTime + UserPreferences.WeaponTrialTimeToNextMission;
                }
            }
        }
    }

    private static bool UseServerTimeStamp
    {
        get
        {
            return PersistentData.HasKey(SERVER_TIMESTAMP_KEY) && DailyChallengeController.isSync;
        }
    }

    private static long ServerTimestamp {
        get
        {
            if(_cachedServerTimestamp < 0)
            {
                // An absent key reads as long.MaxValue.
                _cachedServerTimestamp = PersistentData.GetLong(SERVER_TIMESTAMP_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
            }
            return _cachedServerTimestamp;
        }
        set
        {
            PersistentData.SetLong(SERVER_TIMESTAMP_KEY, value, true);
            _cachedServerTimestamp = value;
        }
    }

    private static long LocalTimestamp
    {
        get
        {
            return PersistentData.GetLong(LOCAL_TIMESTAMP_KEY, long.MaxValue, PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            PersistentData.SetLong(LOCAL_TIMESTAMP_KEY, value, true);
        }
    }

    public static void ResetTimer()
    {
        ResetTimer(UserPreferences.WeaponTrialTimeToNextMission);
    }


    public static void ResetTimer(int timeUntilNextMission)
    {
        if(DailyChallengeController.isSync)
        {
            ServerTimestamp = DailyChallengeController.serverTime + timeUntilNextMission;
            LocalTimestamp = DailyChallengeController.localTime + timeUntilNextMission;
        }
        else
        {
            // Removing the key makes UseServerTimeStamp false until a synced reset writes it
            // again.
            PersistentData.DeleteKey(SERVER_TIMESTAMP_KEY);
            _cachedServerTimestamp = -1;
            LocalTimestamp = DailyChallengeController.localTime + timeUntilNextMission;
        }
    }

    public static void ResetTimerFirstTime()
    {
        // Starts the 900 s timer only when no local deadline exists, so repeated calls keep the
        // running one.
        if(!PersistentData.HasKey(LOCAL_TIMESTAMP_KEY))
        {
            ResetTimer(timeToFirstMission);
        }
    }
}
