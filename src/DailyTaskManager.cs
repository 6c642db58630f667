/*
 * Builds, persists and refreshes the day's task list. Start creates the shared rewards and sets
 * Instance, and it must run before any generation. Every query property calls Refresh first, which
 * rebuilds the list when the stored day is not today or nothing was built yet in this session.
 * Generation is seeded from the date, so the same day yields the same tasks and the same
 * persistence keys, which lets saved progress be found again after a restart. The keys in use are
 * also saved, so the next day can delete them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System;

public class DailyTaskManager : MonoBehaviour
{
    public static DailyTaskManager Instance { get; private set; }
    public static TaskReward FirstDayDailyTaskReward { get; private set; }
    public static TaskReward ShareDailyTaskReward { get; private set; }
    public static TaskReward DailyTaskReward { get; private set; }
    public static TaskReward DayCompletedReward { get; private set; }
    public static TaskReward WeekCompletedReward { get; private set; }

    /// <summary>
    /// Refresh runs first, so a day change during play regenerates the list before counting. The
    /// count includes the all-tasks task itself.
    /// </summary>
    public int TasksCompleted
    {
        get
        {
            int completedTasks = 0;
            Refresh();
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                if (CurrentTasks[ctr].IsCompleted)
                    completedTasks++;
            }
            return completedTasks;
        }
    }
    public int TasksCompletedPercent
    {
        get
        {
            Refresh();
            // The divisor leaves out one task. The result is capped at 99 until every task is
            // complete: 6 tasks with 3 done give 3/5, which is 60.
            int percent = Mathf.RoundToInt(Mathf.Clamp01((float)TasksCompleted / (float)(Instance.CurrentTasks.Count - 1)) * 100);
            return Mathf.Clamp(percent, 0, Instance.HasCompletedAllTasks ? 100 : 99);
        }
    }
    public float TasksCompletedFraction
    {
        get
        {
            Refresh();
            // This is the same ratio as the percentage but as a fraction, capped at 0.99 until all
            // tasks are done.
            float percent = Mathf.Clamp01((float)TasksCompleted / (float)(Instance.CurrentTasks.Count - 1));
            return Mathf.Clamp(percent, 0f, Instance.HasCompletedAllTasks ? 1f : 0.99f);
        }
    }
    public int TasksToClaim
    {
        get
        {
            int i = 0;
            Refresh();
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                if (CurrentTasks[ctr].IsCompleted && !CurrentTasks[ctr].IsClaimed)
                    i++;
            }
            return i;
        }
    }
    public bool HasCompletedAllTasks
    {
        get
        {
            Refresh();
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                if (!CurrentTasks[ctr].IsCompleted)
                    return false;
            }
            return true;
        }
    }
    public bool HasUnclaimedTask
    {
        get
        {
            Refresh();
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                if (CurrentTasks[ctr].IsCompleted && !CurrentTasks[ctr].IsClaimed)
                    return true;
            }

            return false;
        }
    }
    public static string TasksPrefsKeys
    {
        get
        {
            // An empty cache means the value is not loaded, so an empty stored value is read again
            // on every access.
            if (_tasksPrefsKeys == string.Empty)
                _tasksPrefsKeys = ObscuredPrefs.GetString("DailyTaskManager.TasksKeys", string.Empty);

            return _tasksPrefsKeys;
        }
        set
        {
            // The cache is loaded first, so the comparison below is against the stored value and
            // an unchanged value is not written again.
            if (_tasksPrefsKeys == string.Empty)
                _tasksPrefsKeys = TasksPrefsKeys;

            if (value == _tasksPrefsKeys) return;

            ObscuredPrefs.SetString("DailyTaskManager.TasksKeys", value);
            _tasksPrefsKeys = value;
        }
    }
    public static string CurrentDay
    {
        get
        {
            // The same lazy cache as TasksPrefsKeys, but backed by encrypted persistent data.
            if (_currentDay == string.Empty)
                _currentDay = Galnovia.PersistentData.GetString("DailyTaskManager.CurrentDay", string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
            return _currentDay;
        }
        set
        {
            if (_currentDay == string.Empty)
                _currentDay = CurrentDay;
            if (value == _currentDay) return;

            Galnovia.PersistentData.SetString("DailyTaskManager.CurrentDay", value);
            _currentDay = value;
        }
    }
    public const string dateFormat = "dd-MM-yyyy";
    /// <summary>
    /// This is the number of claimed all-tasks rewards needed before the weekly reward can be
    /// claimed.
    /// </summary>
    public const int daysRequiredToClaimWeeklyReward = 6;

    public List<DailyTask> CurrentTasks { get; private set; }
    public CompleteAllTasksDailyTask CompleteAllTasksDailyTask { get; private set; }
    public static int DaysCompletedForWeeklyReward
    {
        get
        {
            return Galnovia.PersistentData.GetInt("DailyTaskManager.DaysCompletedForWeeklyReward", 0, Galnovia.PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            Galnovia.PersistentData.SetInt("DailyTaskManager.DaysCompletedForWeeklyReward", value);
        }
    }
    public static bool CanClaimAllTasksCompletedReward { get { return Instance != null && Instance.CompleteAllTasksDailyTask != null && Instance.CompleteAllTasksDailyTask.IsCompleted && !Instance.CompleteAllTasksDailyTask.IsClaimed; } }
    public static bool CanClaimWeeklyReward { get { return DaysCompletedForWeeklyReward >= daysRequiredToClaimWeeklyReward; } }
    /// <summary>
    /// Keys are joined with this character, and splitting drops the empty entry left by the leading
    /// separator.
    /// </summary>
    public static char[] tasksSeparator = new char[] { ';' };
    private bool generated;
    private static string FirstDay
    {
        get
        {
            return Galnovia.PersistentData.GetString("DailyTaskManager.FirstDay", string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
        }
        set
        {
            Galnovia.PersistentData.SetString("DailyTaskManager.FirstDay", value);
        }
    }
    private static string _tasksPrefsKeys = string.Empty;
    private static string _currentDay = string.Empty;
    private int nextTaskIndex;
    private System.Random rng;

    private void Start()
    {
        // The rewards created below are static and read by generation, so Initialize and the query
        // properties rely on Start having run.
        Instance = this;

        FirstDayDailyTaskReward = new CoinDailyTaskReward(500);
        ShareDailyTaskReward = new EaglesDailyTaskReward(UserPreferences.FacebookShareEaglesAmount);
        DailyTaskReward = new CoinDailyTaskReward(200);
        DayCompletedReward = new CoinDailyTaskReward(UserPreferences.DayCompletedReward);
        WeekCompletedReward = new CoinDailyTaskReward(UserPreferences.WeeklyReward);
    }

    private void OnDestroy()
    {
        // This removes every task's event handlers and the completion popup handler, so a
        // destroyed manager no longer reacts to events.
        UnregisterEvents();
    }

    public void Initialize()
    {
        // The first launch day is recorded only once, and generation compares it with today to
        // pick the fixed first-day set.
        if (string.IsNullOrEmpty(FirstDay))
            FirstDay = DateTime.Now.ToString(dateFormat);
        Refresh();
    }

    public void Refresh()
    {
        if (CurrentDay != DateTime.Now.ToString(dateFormat))
        {
            // The previous day's progress and claimed entries are deleted before new tasks are
            // built.
            ClearOldTasksPrefs();
            GenerateNewTasks();
        }
        else if (!generated)
        {
            GenerateNewTasks();
        }
    }

    private void GenerateNewTasks()
    {
        DateTime dt = DateTime.Now;
        nextTaskIndex = 0;
        // The seed sums year, month and day, so every call on the same day picks the same tasks
        // and targets.
        rng = new System.Random(dt.Year + dt.Month + dt.Day);
        // Old tasks must drop their handlers before the list is replaced, or they would keep
        // counting events.
        UnregisterEvents();
        CurrentTasks = new List<DailyTask>();
        // The day is stored before the first-day comparison and before the keys are saved, so a
        // later Refresh today does not regenerate.
        CurrentDay = DateTime.Now.ToString(dateFormat);
        if (CurrentDay == FirstDay)
        {
            AddFirstDayTasks();
        }
        else
        {
            AddRandomTasks(5);
        }

        // The target is the count of the tasks added so far, so with five tasks it needs five
        // completions. Its index continues after theirs.
        CompleteAllTasksDailyTask = new CompleteAllTasksDailyTask(++nextTaskIndex, DayCompletedReward, CurrentTasks.Count);
        CurrentTasks.Add(CompleteAllTasksDailyTask);

        RegisterEvents();
        // The keys are saved after the full list exists, so the all-tasks task's keys are deleted
        // the next day too.
        SavePrefsKeysOfCurrentTasks();
        generated = true;
    }

    private void AddFirstDayTasks()
    {
        // The indices run from 1 to 5 here, so each first-day task gets a distinct Id in its keys.
        CurrentTasks.Add(new FacebookShareDailyTask(++nextTaskIndex, ShareDailyTaskReward));
        CurrentTasks.Add(new CompleteMissionDailyTask(++nextTaskIndex, FirstDayDailyTaskReward, ChallengeMission.Type.primary, 5));
        CurrentTasks.Add(new CompleteMissionDailyTask(++nextTaskIndex, FirstDayDailyTaskReward, ChallengeMission.Type.sniper, 3));
        CurrentTasks.Add(new BuyUpgradeDailyTask(++nextTaskIndex, FirstDayDailyTaskReward, 1));
        CurrentTasks.Add(new CollectStarsDailyTask(++nextTaskIndex, FirstDayDailyTaskReward, 20));
    }

    private void AddRandomTasks(int count)
    {
        // Every candidate is built before any pick, so the random draws for the targets always
        // happen in the same order. Next(1, 6) gives 1 to 5, and 5 * Next(1, 4) gives 5, 10 or 15.
        List<DailyTask> allPossibleTasks = new List<DailyTask>()
        {
            new KnifeKillDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)),
            new ShootDownGrenadesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)),
            new ShootDownRpgDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)),
            new HeadshotsDailyTask(nextTaskIndex, DailyTaskReward, 5 * rng.Next(1, 4)),
            new KillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, 5 * rng.Next(1, 7)),
            new CompleteMissionDailyTask(nextTaskIndex, DailyTaskReward, ChallengeMission.Type.survival, rng.Next(1, 4)),
            new GrenadeUsedDailyTask(nextTaskIndex, DailyTaskReward, 1),
            new AdrenalineUsedDailyTask(nextTaskIndex, DailyTaskReward, 1),
            new MedkitUsedDailyTask(nextTaskIndex, DailyTaskReward, 1),
            new CollectStarsDailyTask(nextTaskIndex, DailyTaskReward, 5 * rng.Next(2, 5)),
            new BarrelDestroyedDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)),
            new ReloadWeaponDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)),
            new SpecificKillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(2, 4), GearItem.GearItemCategory.SNIPER_RIFLE, true, true, false),
            new SpecificKillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6), GearItem.GearItemCategory.ASSAULT_RIFLE, false, false, true),
            new DominatingDailyTask(nextTaskIndex, DailyTaskReward, 3)
        };
        // The gyroscope task is added only if the day's stored decision allows it, so the
        // candidate list, and therefore the picks, stay the same all day.
        if (CompleteMissionUsingGyroscopeDailyTask.CanBeRandomedToday)
            allPossibleTasks.Add(new CompleteMissionUsingGyroscopeDailyTask(nextTaskIndex, DailyTaskReward));
        for (int ctr = 0; ctr < count; ctr++)
        {
            // Each pick is removed from the candidates, so the tasks chosen are distinct. Five
            // picks need at least five candidates.
            int randomedIndex = rng.Next(allPossibleTasks.Count);
            CurrentTasks.Add(allPossibleTasks[randomedIndex]);
            allPossibleTasks.RemoveAt(randomedIndex);
        }
    }

    private void SavePrefsKeysOfCurrentTasks()
    {
        StringBuilder prefsKeys = new StringBuilder();
        if (CurrentTasks != null)
        {
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                prefsKeys.Append(tasksSeparator);
                prefsKeys.Append(CurrentTasks[ctr].CurrentStepPrefsKey);
                prefsKeys.Append(tasksSeparator);
                prefsKeys.Append(CurrentTasks[ctr].IsClaimedPrefsKey);
            }
        }
        TasksPrefsKeys = prefsKeys.ToString();
    }

    private void RegisterEvents()
    {
        if (CurrentTasks != null)
        {
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                // Completed tasks are not subscribed, so restored progress at the target does not
                // grow.
                if (!CurrentTasks[ctr].IsCompleted)
                    CurrentTasks[ctr].RegisterIncrementEvents();
            }
        }
        Evt<DailyTask>.Register(DailyTask.taskCompletedEvent, OnTaskCompleted);
    }

    private void UnregisterEvents()
    {
        if (CurrentTasks != null)
        {
            for (int ctr = 0; ctr < CurrentTasks.Count; ctr++)
            {
                CurrentTasks[ctr].UnregisterIncrementEvents();
            }
        }
        Evt<DailyTask>.Unregister(DailyTask.taskCompletedEvent, OnTaskCompleted);
    }

    private void OnTaskCompleted(DailyTask task)
    {
        // The popup loads asynchronously, and the callback shows the description of the task that
        // just completed.
        PopupLoader.PopupDelegate<DailyTasksNotificationPopup> onPopupLoaded = popup =>
        {
            popup.Show(task.Description);
        };
        PopupLoader.Instance.GetPopup(onPopupLoaded);
    }

    private static void ClearOldTasksPrefs()
    {
        // If no keys were saved, nothing is deleted.
        string[] oldTasksPrefsKeys = TasksPrefsKeys.Split(tasksSeparator, StringSplitOptions.RemoveEmptyEntries);
        for (int ctr = 0; ctr < oldTasksPrefsKeys.Length; ctr++)
        {
            Galnovia.PersistentData.DeleteKey(oldTasksPrefsKeys[ctr]);
        }
        TasksPrefsKeys = string.Empty;
    }

    public static void HardReset()
    {
        // The current day is set to today and the first day to yesterday, so the next generation
        // uses random tasks rather than the first-day set.
        CurrentDay = DateTime.Now.ToString(dateFormat);
        FirstDay = DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToString(dateFormat);
        ClearOldTasksPrefs();
    }

    public static void ClaimWeeklyReward()
    {
        // Six claimed days are required, and the counter goes back to zero only after the reward
        // is granted.
        if (CanClaimWeeklyReward)
        {
            WeekCompletedReward.Claim("WeeklyCompletedDailyTask");
            DaysCompletedForWeeklyReward = 0;
        }
    }

    public static void ClaimAllTasksCompletedReward()
    {
        // Instance and its task list must already exist. ClaimReward itself checks completion and
        // the claimed flag.
        Instance.CompleteAllTasksDailyTask.ClaimReward();
    }
}
