/*
 * Provides the base for all daily tasks. Progress and the claimed flag are read from persistent
 * storage on every access, under keys each subclass builds. Subclasses subscribe to game events
 * and raise CurrentStep. The setter clamps the value, saves it, fires the completion events once,
 * and unsubscribes the task when it is done. ClaimReward hands the reward out once, only after
 * completion.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

public abstract class DailyTask
{
    public const string taskCompletedEvent = "DailyTask.onTaskCompleted";

    public UIButtonDelegate.UIDelegate OnGoButtonClicked { get; private set; }
    public int Id { get; private set; }
    /// <summary>
    /// This name is reported to analytics on completion and passed as the reason when claiming, for
    /// example CollectStarsDailyTask_20.
    /// </summary>
    public string AnalyticsName { get { return GetType().Name + "_" + StepsToComplete; } }
    public TaskReward Reward { get; private set; }
    public int CurrentStep
    {
        get { return Galnovia.PersistentData.GetInt(CurrentStepPrefsKey, 0, Galnovia.PersistentData.StartTrackMode.encrypted); }
        set
        {
            // Completion is captured before the write, so the completion events fire only on the
            // transition from incomplete to complete, not on later writes at the target.
            bool dispatchTaskCompleted = !IsCompleted;
            // The value is clamped to the range 0 to target: with a target of 3, writing 5 stores
            // 3 and writing -1 stores 0.
            Galnovia.PersistentData.SetInt(CurrentStepPrefsKey, Mathf.Clamp(value, 0, StepsToComplete));
            Galnovia.PersistentData.Save();
            if (IsCompleted)
            {
                if (dispatchTaskCompleted)
                {
                    Evt<string>.Dispatch("GameAnalytics.DailyTaskCompleted", AnalyticsName);
                    Evt<DailyTask>.Dispatch(taskCompletedEvent, this);
                }
                // Once complete, the task stops listening to its events, including on repeated
                // writes.
                UnregisterIncrementEvents();
            }
            Evt<DailyTask>.Dispatch("DailyTask.TaskStatusChanged", this);
        }
    }
    public bool IsClaimed
    {
        get { return Galnovia.PersistentData.GetBool(IsClaimedPrefsKey, false, Galnovia.PersistentData.StartTrackMode.encrypted); }
        set { Galnovia.PersistentData.SetBool(IsClaimedPrefsKey, value); }
    }
    public int StepsToComplete { get; set; }
    public string Description { get; set; }
    public float Progress
    {
        get
        {
            // A target of zero or less would divide by zero, so the progress is reported as 0.
            if (StepsToComplete <= 0)
                return 0f;
            return Mathf.Clamp01((float)CurrentStep / (float)StepsToComplete);
        }
    }
    public bool IsCompleted { get { return CurrentStep >= StepsToComplete; } }
    public abstract string CurrentStepPrefsKey { get; }
    public abstract string IsClaimedPrefsKey { get; }

    public DailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked = null)
    {
        Id = id;
        Reward = reward;
        OnGoButtonClicked = onGoButtonClicked;
    }

    public virtual void ClaimReward()
    {
        if (IsCompleted && !IsClaimed)
        {
            // The reward is granted before the flag is set, and the flag is then saved, so the
            // claim is not repeated after a restart.
            Reward.Claim(AnalyticsName);
            IsClaimed = true;
            ObscuredPrefs.Save();
        }
    }

    public abstract void RegisterIncrementEvents();
    public abstract void UnregisterIncrementEvents();
}
