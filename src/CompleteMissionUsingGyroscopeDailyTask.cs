/*
 * Counts missions completed while the controls are set to gyroscope. Each MissionCompleted event
 * adds a step only if the current control type is gyro, whatever the mission's type.
 * CanBeRandomedToday decides once per day whether the task may be offered. It stores that decision
 * in two persisted entries, so later checks on the same day return the same answer even if the
 * device or control settings change.
 */
using System;
using UnityEngine;

public class CompleteMissionUsingGyroscopeDailyTask : DailyTask
{
    private const string dateFormat = "dd-MM-yyy";

    private ChallengeMission.Type missionType;

    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }
    /// <summary>
    /// Returns the day's stored decision if either entry holds today's date string. Otherwise it
    /// computes the decision now and saves it.
    /// </summary>
    public static bool CanBeRandomedToday
    {
        get
        {
            if (Galnovia.PersistentData.GetString("GyroscopeDailyTask.AddedToList", string.Empty, Galnovia.PersistentData.StartTrackMode.notEncrypted) == DateTime.Now.ToString(dateFormat))
                return true; // was randomed today
            if (Galnovia.PersistentData.GetString("GyroscopeDailyTask.NotAddedToList", string.Empty, Galnovia.PersistentData.StartTrackMode.notEncrypted) == DateTime.Now.ToString(dateFormat))
                return false; // final result was taken in the past

            // check the current state and save a final result
            bool hasGyro = (SystemInfo.supportsGyroscope && UserPreferences.currentControlsType != ControlsType.GYRO); // add only if gyro is supported and it is not the current control type
            // Exactly one of the two entries is stamped with today and the other is cleared, so
            // only one of the two checks above can match later in the day.
            Galnovia.PersistentData.SetString("GyroscopeDailyTask.AddedToList", hasGyro ? DateTime.Now.ToString(dateFormat) : string.Empty, false);
            Galnovia.PersistentData.SetString("GyroscopeDailyTask.NotAddedToList", !hasGyro ? DateTime.Now.ToString(dateFormat) : string.Empty, false);
            return hasGyro;
        }
    }

    /// <summary>
    /// The default target of one uses the singular text, and a larger target formats the count into
    /// the plural text.
    /// </summary>
    public CompleteMissionUsingGyroscopeDailyTask(int id, TaskReward reward, int missionsToComplete = 1) : base(id, reward, null)
    {
        StepsToComplete = missionsToComplete;
        if (missionsToComplete > 1)
        {
            Description = string.Format(Localization.Get("dailyTaskGyro"), missionsToComplete);
        }
        else
        {
            Description = Localization.Get("dailyTaskGyroSingle");
        }
    }

    public override void RegisterIncrementEvents()
    {
        Evt<ChallengeMission, float, float, float, float>.Register("GameAnalytics.MissionCompleted", OnMissionCompleted);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt<ChallengeMission, float, float, float, float>.Unregister("GameAnalytics.MissionCompleted", OnMissionCompleted);

    }

    private void OnMissionCompleted(ChallengeMission mission, float rewardForMission, float fps, float frameTimeMin, float frameTimeMax)
    {
        // The check looks at the control type at the moment of completion, so a mission played
        // with other controls does not count even if gyro is selected later.
        if (UserPreferences.currentControlsType == ControlsType.GYRO)
        {
            CurrentStep++;
        }
    }
}
