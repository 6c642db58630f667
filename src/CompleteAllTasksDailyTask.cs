/// <summary>
/// Tracks whether every other task of the day is done. Whenever another task's status changes, its
/// step is overwritten with the manager's count of completed tasks. Claiming this task's reward
/// also counts one day toward the weekly reward.
/// </summary>
public sealed class CompleteAllTasksDailyTask : DailyTask
{
    public override string CurrentStepPrefsKey { get { return "DailyTask_" + GetType().Name + Id + StepsToComplete; } }
    public override string IsClaimedPrefsKey { get { return "DailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete; } }

    public CompleteAllTasksDailyTask(int id, TaskReward reward, int tasksToComplete) : base(id, reward, null)
    {
        StepsToComplete = tasksToComplete;
        Description = string.Format(Localization.Get("dailyTaskCompleteAll"));
    }

    public override void RegisterIncrementEvents()
    {
        Evt<DailyTask>.Register("DailyTask.TaskStatusChanged", OnTaskChanged);
    }

    public override void UnregisterIncrementEvents()
    {
        Evt<DailyTask>.Unregister("DailyTask.TaskStatusChanged", OnTaskChanged);
    }

    private void OnTaskChanged(DailyTask task)
    {
        // The CurrentStep setter dispatches TaskStatusChanged for this task too, so without this
        // check setting the step would call this handler again and recurse.
        if (task != this)
            CurrentStep = DailyTaskManager.Instance.TasksCompleted;
    }

    public override void ClaimReward()
    {
        if (IsCompleted && !IsClaimed)
        {
            base.ClaimReward();
            // The day counter only goes up when the base claim actually ran, so claiming twice
            // counts the day once.
            DailyTaskManager.DaysCompletedForWeeklyReward++;
        }
    }
}
