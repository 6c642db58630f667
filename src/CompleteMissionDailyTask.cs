/*
 * Counts completed missions of one ChallengeMission type toward a daily goal. The mission type is
 * fixed at construction. It picks the description and is part of both persistence keys. While the
 * task is registered, each MissionCompleted event adds one step, but only when the finished
 * mission's type matches.
 */
using System;

public class CompleteMissionDailyTask : DailyTask
{
    /// <summary>
    /// This is the only filter on which missions count, and it also keeps this task's keys apart
    /// from tasks for other mission types.
    /// </summary>
    private ChallengeMission.Type missionType;

    public override string CurrentStepPrefsKey
    {
        // The mission type is appended, so a primary task and a sniper task with the same Id and
        // target read and write different progress entries.
        get { return "DailyTask_" + GetType().Name + Id + StepsToComplete + missionType.ToString(); }
    }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete + missionType.ToString(); } }

    public CompleteMissionDailyTask(int id, TaskReward reward, ChallengeMission.Type missionType, int missionsToComplete = 1) : base(id, reward, null)
    {
        StepsToComplete = missionsToComplete;
        this.missionType = missionType;
        if (missionsToComplete > 1)
        {
            // Any type other than primary or survival falls through to the sniper text.
            if (missionType == ChallengeMission.Type.primary)
                Description = string.Format(Localization.Get("dailytaskcompleteprimarymissions"), missionsToComplete);
            else if (missionType == ChallengeMission.Type.survival)
                Description = string.Format(Localization.Get("dailytaskcompletesurvivalmissions"), missionsToComplete);
            else
                Description = string.Format(Localization.Get("dailytaskcompletesnipermissions"), missionsToComplete);
        }
        else
        {
            // The same three-way choice as above, but using the singular texts without a count.
            if (missionType == ChallengeMission.Type.primary)
                Description = Localization.Get("dailytaskcompleteprimarymissionsSingle");
            else if (missionType == ChallengeMission.Type.survival)
                Description = Localization.Get("dailytaskcompletesurvivalmissionsSingle");
            else
                Description = Localization.Get("dailytaskcompletesnipermissionsSingle");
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
        // Missions of other types arrive through the same event and are ignored.
        if (mission.missionType == missionType)
        {
            CurrentStep++;
        }
    }
}
