using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Galnovia;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Start-up for the rewards jobs (18 to 22): the game booted to the main menu as in ProfileRun,
    /// with the process statics of these jobs' classes as a new process has them.
    /// </summary>
    internal static class RewardsRun
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static void Set(Type t, string field, object value) { t.GetField(field, Statics).SetValue(null, value); }

        /// <summary>
        /// What a new process has in the statics these jobs keep (a cached day and task keys, star box
        /// and timer caches, the free crate stamps, the reward schedule, the achievements' downloads
        /// and unsent steps, the social sign-in flags), and the cached values of UserPreferences that
        /// the profile's reset leaves at zero instead of their initial -1.
        /// </summary>
        public static void NewProcess()
        {
            Set(typeof(DailyTaskManager), "_tasksPrefsKeys", string.Empty);
            Set(typeof(DailyTaskManager), "_currentDay", string.Empty);
            typeof(DailyTaskManager).GetProperty("Instance").SetValue(null, null);
            StarBonusManager.starsInBox = 0;
            StarBonusManager.WithoutCounting = false;
            foreach (string f in new[] { "_cachedServerTimestamp", "_cachedServerTimestampStarCollect", "_cachedLocalTimestamp", "_cachedLocalTimestampStarCollect" })
                Set(typeof(StarBonusTimeManager), f, -1L);
            Set(typeof(DailyRewardController), "localOrServerTime", new LocalOrServerTime("dailyRewardTimeLocal", "dailyRewardTimeServer"));
            RewardsController.RewardsSchedule.Clear();
            ClockStarBonus.unlockBox = false;
            GlowStarBonus.isGlow = false;
            Set(typeof(AchievementManager), "achievementsData", null);
            Set(typeof(AchievementManager), "achievementsDescriptions", null);
            foreach (AchievementManager.Achievement a in AchievementManager.availableAchievements) a.cachedIncrement = 0;
            Set(typeof(SocialManager), "_socialSignInPending", false);
            Set(typeof(SocialManager), "_achievementsRestored", false);
            SocialManager.CanSaveTrackableData = false;
            Set(typeof(DailyChallengeController), "_serverTimestamp", 0L);
            Set(typeof(DailyChallengeController), "_localTimestamp", 0L);
            foreach (string f in new[] { "_cachedVideoForEnergyCooldown", "_cachedWeaponTrialTimeToNextMission", "_cachedShowInterstitials", "_cachedTimeToNextStarBonus" })
                Set(typeof(UserPreferences), f, -1);
            Set(typeof(UserPreferences), "cachedUpgradeCoeff", new List<float>());
        }

        /// <summary>The game started as host/ does, in a new process on that folder (ProfileRun.Start with these statics too).</summary>
        public static GameRun Start(string dataDir = null)
        {
            ProfileRun.Device(dataDir ?? GameRun.NewDataDir());
            NewProcess();
            return GameRun.Start(Environment.GetEnvironmentVariable("GAME_DATA_DIR"));
        }

        /// <summary>Booted to the main menu: on a first install the tutorial is passed and the game restarted (as ProfileRun.StartInMenu).</summary>
        public static GameRun StartInMenu(string dataDir = null)
        {
            GameRun run = Start(dataDir);
            run.Wait(30f);
            if (GameRun.ActiveScene != Scenes.MainMenu)
            {
                UnityHelpers.MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
                PersistentData.SetInt("ssg08", 1, true);
                PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
                run.Quit();
                run = Start(run.DataDir);
                run.Wait(30f);
            }
            Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
            return run;
        }

        /// <summary>The host's input lines, one after the other; what the host answered.</summary>
        public static string Type(params string[] lines)
        {
            StringWriter output = new StringWriter();
            foreach (string line in lines) Program.Command(line, output);
            return output.ToString();
        }

        public static string Label(string name)
        {
            GameObject go = Program.FindActive(name);
            Assert.True(go != null, "no active object named " + name);
            return go.GetComponent<UILabel>().text;
        }

        public static bool Active(string name) { return Program.FindActive(name) != null; }
    }

    /// <summary>Daily tasks: DailyTaskManager and its tasks, DailyTasksScreen, the rewards, the weekly reward.</summary>
    public class DailyTasksTests
    {
        private static string Today { get { return DateTime.Now.ToString(DailyTaskManager.dateFormat); } }

        private static string DaysAgo(int days) { return DateTime.Now.AddDays(-days).ToString(DailyTaskManager.dateFormat); }

        private static DailyTask Task<T>() where T : DailyTask
        {
            return DailyTaskManager.Instance.CurrentTasks.Find(t => t is T);
        }

        [Fact]
        public void TheFirstDaysTasksAdvanceOnGameEventsAndAFinishedTasksRewardIsClaimedOnce()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                RewardsRun.Type("click OpenDailyTasks", "wait 0.5");
                Assert.Equal("Share on Facebook", RewardsRun.Label("Card1Task"));
                Assert.Equal("Collect 20 stars", RewardsRun.Label("Card5Task"));
                Assert.Equal("Finish all daily tasks", RewardsRun.Label("Card6Task"));
                Assert.Equal("500", RewardsRun.Label("Card5Reward"));

                // A mission's stars: 12 then 9 of the 20 asked for (the step stops at 20).
                StarBonusManager.StarsGathered += 12;
                Assert.Equal(12, Task<CollectStarsDailyTask>().CurrentStep);
                Assert.False(Task<CollectStarsDailyTask>().IsCompleted);
                StarBonusManager.StarsGathered += 9;
                Assert.Equal(20, Task<CollectStarsDailyTask>().CurrentStep);
                run.Wait(0.5f);
                Assert.Equal("Collect 20 stars", RewardsRun.Label("TaskCompleted"));
                Assert.Equal(1, DailyTaskManager.Instance.TasksToClaim);

                float coins = UserPreferences.SoftCurrency;
                RewardsRun.Type("click MapBackButton", "click OpenDailyTasks", "wait 0.5", "click Card5Claim", "click Card5Claim");
                Assert.Equal(coins + 500f, UserPreferences.SoftCurrency);
                Assert.True(Task<CollectStarsDailyTask>().IsClaimed);
                Assert.Equal(0, DailyTaskManager.Instance.TasksToClaim);
                Assert.Equal(0.2f, Program.FindActive("tasksProgress").GetComponent<UISprite>().fillAmount, 3);
                run.Quit();
            });
        }

        /// <summary>The menu's daily tasks button keeps following the day's progress after it has opened.</summary>
        [Fact]
        public void TheMenuButtonFollowsTheTasksProgress()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                run.Wait(1f);
                Assert.Equal("0 / 5", RewardsRun.Label("DailyTasksProgress"));
                StarBonusManager.StarsGathered += 20;
                run.Wait(1f);
                Assert.Equal("1 / 5", RewardsRun.Label("DailyTasksProgress"));
                run.Quit();
            });
        }

        /// <summary>Two tasks finished one after the other: each shows its banner, the second once the first has gone by itself, then none.</summary>
        [Fact]
        public void EachFinishedTaskShowsItsBannerWhichGoesByItself()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                StarBonusManager.StarsGathered += 20;
                run.Wait(0.5f);
                Task<BuyUpgradeDailyTask>().CurrentStep = 1;
                run.Wait(0.5f);
                Assert.Equal("Collect 20 stars", RewardsRun.Label("TaskCompleted"));
                run.Wait(3f);
                Assert.Equal("Buy an upgrade", RewardsRun.Label("TaskCompleted"));
                run.Wait(4f);
                Assert.False(RewardsRun.Active("TaskCompleted"));
                run.Quit();
            });
        }

        /// <summary>A won primary mission counts for the primary missions task, its stars for the stars task; the sniper task waits for its own type.</summary>
        [Fact]
        public void AWonMissionAdvancesTheTasksOfItsKind()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);
                MissionEndTests.KillEnemies(run, 3, true);
                run.Wait(14f);
                ChallengeMission mission = MissionPlay.Current;
                List<DailyTask> tasks = DailyTaskManager.Instance.CurrentTasks;
                Assert.Equal(1, tasks.Find(t => t.CurrentStepPrefsKey.EndsWith("primary")).CurrentStep);
                Assert.Equal(0, tasks.Find(t => t.CurrentStepPrefsKey.EndsWith("sniper")).CurrentStep);
                Assert.True(mission.StarsTaken > 0);
                Assert.Equal(mission.StarsTaken, Task<CollectStarsDailyTask>().CurrentStep);
                Assert.Equal(0, DailyTaskManager.Instance.TasksCompleted);
                run.Quit();
            });
        }

        /// <summary>
        /// The complete-all task finishes with the day's other tasks; its reward counts one day
        /// towards the week, and the weekly reward is paid only once the code's six days are counted.
        /// </summary>
        [Theory]
        [InlineData(5, true)]
        [InlineData(4, false)]
        public void TheDaysRewardCountsADayAndTheWeeklyRewardComesAfterSixDays(int daysBefore, bool weeklyPaid)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                PersistentData.SetInt("DailyTaskManager.DaysCompletedForWeeklyReward", daysBefore);
                // The day's other tasks were done earlier today (saved progress); the last one is the stars.
                foreach (DailyTask t in DailyTaskManager.Instance.CurrentTasks)
                    if (!(t is CollectStarsDailyTask) && !(t is CompleteAllTasksDailyTask))
                        PersistentData.SetInt(t.CurrentStepPrefsKey, t.StepsToComplete);
                RewardsRun.Type("click OpenDailyTasks", "wait 0.5");
                float coins = UserPreferences.SoftCurrency;

                // Not yet: the day's reward asks for every task first.
                RewardsRun.Type("click ClaimDayReward", "wait 0.5");
                Assert.Equal("DAILY BONUS", RewardsRun.Label("StoryTitle"));
                Assert.Equal(coins, UserPreferences.SoftCurrency);
                Assert.False(DailyTaskManager.Instance.HasCompletedAllTasks);

                StarBonusManager.StarsGathered += 20;
                Assert.True(DailyTaskManager.Instance.CompleteAllTasksDailyTask.IsCompleted);
                Assert.True(DailyTaskManager.Instance.HasCompletedAllTasks);
                RewardsRun.Type("click StoryClose", "click ClaimDayReward", "click ClaimDayReward", "wait 0.5");
                Assert.Equal(coins + 3000f, UserPreferences.SoftCurrency);
                Assert.Equal(daysBefore + 1, DailyTaskManager.DaysCompletedForWeeklyReward);
                Assert.True(RewardsRun.Active("Day" + (daysBefore + 2) + "Today"));
                Assert.True(RewardsRun.Active("Day" + (daysBefore + 1) + "Done"));

                RewardsRun.Type("click ClaimWeekReward", "wait 0.5");
                Assert.Equal(coins + 3000f + (weeklyPaid ? 10000f : 0f), UserPreferences.SoftCurrency);
                Assert.Equal(weeklyPaid ? 0 : daysBefore + 1, DailyTaskManager.DaysCompletedForWeeklyReward);
                if (!weeklyPaid) Assert.Equal("WEEKLY BONUS", RewardsRun.Label("StoryTitle"));
                else Assert.True(RewardsRun.Active("Day1Today"));
                run.Quit();
            });
        }

        /// <summary>
        /// A claimed reward stays claimed after a restart, and the next day draws five new tasks
        /// (the first day's set is not drawn again) and drops the day before's progress.
        /// </summary>
        [Fact]
        public void ClaimsSurviveARestartAndTheNextDayBringsNewTasks()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                StarBonusManager.StarsGathered += 20;
                float coins = UserPreferences.SoftCurrency;
                RewardsRun.Type("click OpenDailyTasks", "wait 0.5", "click Card5Claim");
                Assert.Equal(coins + 500f, UserPreferences.SoftCurrency);
                string starsKey = Task<CollectStarsDailyTask>().CurrentStepPrefsKey;
                run.Quit();

                // The same day again: the task is still done and claimed, and claiming pays nothing.
                run = RewardsRun.StartInMenu(run.DataDir);
                Assert.True(Task<CollectStarsDailyTask>().IsCompleted);
                Assert.True(Task<CollectStarsDailyTask>().IsClaimed);
                RewardsRun.Type("click OpenDailyTasks", "wait 0.5", "click Card5Claim");
                Assert.Equal(coins + 500f, UserPreferences.SoftCurrency);
                Assert.Equal(0, DailyTaskManager.Instance.TasksToClaim);
                // The tasks were drawn yesterday, the first day was the day before.
                PersistentData.SetString("DailyTaskManager.FirstDay", DaysAgo(2));
                PersistentData.SetString("DailyTaskManager.CurrentDay", DaysAgo(1));
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                List<DailyTask> tasks = DailyTaskManager.Instance.CurrentTasks;
                Assert.Equal(6, tasks.Count);
                Assert.IsType<CompleteAllTasksDailyTask>(tasks[5]);
                Assert.Equal(5, tasks[5].StepsToComplete);
                Assert.DoesNotContain(tasks, t => t is FacebookShareDailyTask);
                Assert.All(tasks, t => Assert.Equal(0, t.CurrentStep));
                Assert.All(tasks, t => Assert.False(t.IsClaimed));
                Assert.Equal(6, new HashSet<string>(tasks.ConvertAll(t => t.CurrentStepPrefsKey)).Count);
                Assert.False(PersistentData.HasKey(starsKey));
                Assert.Equal(Today, DailyTaskManager.CurrentDay);
                RewardsRun.Type("click OpenDailyTasks", "wait 0.5");
                Assert.Equal(tasks[0].Description, RewardsRun.Label("Card1Task"));
                Assert.Equal("200", RewardsRun.Label("Card1Reward"));
                run.Quit();
            });
        }
    }
}
