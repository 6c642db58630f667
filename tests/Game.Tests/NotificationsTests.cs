/*
 * Checks that pausing the app schedules Android local notifications and resuming cancels them.
 * Each test clears the recorded plugin calls and then pauses or resumes the app on the main
 * thread. It reads back the calls whose text starts with a given prefix, and the notification ids
 * saved in ObscuredPrefs. Delays are parsed out of the recorded call strings.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Local notifications: NotificationsManager on the Android plugin.</summary>
    public class NotificationsTests
    {
        const string Plugin = "com.androidnative.features.notifications.LocalNotificationManager.CallStatic(";
        const string Schedule = Plugin + "ScheduleLocalNotification, Major GUN, ";
        const string Cancel = Plugin + "canselLocalNotification, ";

        static List<string> Calls(string prefix)
        {
            // The list is shared with calls recorded on the main thread, so it is read under its
            // own lock and copied before it is filtered.
            lock (AndroidJavaObject.Recorded) return AndroidJavaObject.Recorded.Where(c => c.StartsWith(prefix)).ToList();
        }

        static string[] SavedIds()
        {
            // Ids are stored joined by ';'. Empty pieces are dropped, so an absent or empty key
            // gives an empty array.
            return ObscuredPrefs.GetString("scheduledNotificationsIds", "").Split(';').Where(s => s.Length > 0).ToArray();
        }

        /// <summary>The delay of the scheduled notification with this text (the text may hold commas).</summary>
        static List<int> Delays(string text)
        {
            // The notification text is part of the prefix, so commas inside it cannot shift the
            // fields. The delay is the first comma-separated field after it: "…, Major GUN, Hi,
            // 70, …" gives 70.
            return Calls(Schedule + text + ", ").Select(c => int.Parse(c.Substring((Schedule + text + ", ").Length).Split(',')[0])).ToList();
        }

        [Fact]
        public void LeavingTheGameSchedulesTheComputedNotificationsAndComingBackCancelsThem()
        {
            Isolated.Run(() =>
            {
                // Cleared before the start, so the init call of this run is recorded.
                AndroidJavaObject.Recorded.Clear();
                SettingsTests.StartInMenu(open: false);
                Assert.Contains(Plugin + "InitPushNotifications, ic_launcher, , true, false)", Calls(Plugin));

                // Two energy points spent, the free crate opened just now.
                DailyChallengeController.RefillEnergyToMax();
                DailyChallengeController.UseEnergy(2);
                DailyRewardController.SaveDailyTime();
                // Cleared after the setup, so only the calls made by the pause below are
                // inspected.
                AndroidJavaObject.Recorded.Clear();

                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));

                // Energy full again in: the running refill + one more point + 10 s of margin.
                int refill = DailyChallengeController.oneEnergyRefillTimeInMinutes * 60;
                int energy = Assert.Single(Delays(Localization.Get("PushEnergy")));
                // Two seconds of slack allow for time passing between the energy use and the
                // pause. With a 5-minute refill, refill is 300 and the delay must fall in
                // 608..610.
                Assert.InRange(energy, 10 + 2 * refill - 2, 10 + 2 * refill);
                int crate = Assert.Single(Delays(Localization.Get("freeBonusPush")));
                // 14400 s (four hours) plus 5 s, with the same two seconds of slack.
                Assert.InRange(crate, 5 + 14400 - 2, 5 + 14400);

                // Fourteen daily reminders at one hour of the day, never the same text twice in a row.
                List<string> retention = Calls(Schedule).Where(c => Enumerable.Range(0, 5).Any(i => c.StartsWith(Schedule + Localization.Get("retentionNotification" + i) + ", "))).ToList();
                Assert.Equal(14, retention.Count);
                List<int> days = Enumerable.Range(0, 5).SelectMany(i => Delays(Localization.Get("retentionNotification" + i))).OrderBy(d => d).ToList();
                // The first reminder falls between 23 and 24 hours from now, and each later one is
                // exactly a day after the one before.
                Assert.InRange(days[0], 23 * 3600 - 1, 24 * 3600);
                for (int i = 1; i < days.Count; i++) Assert.Equal(86400, days[i] - days[i - 1]);
                // Splitting on ", " puts the notification text at index 2. The calls are compared
                // in the order they were recorded.
                for (int i = 1; i < retention.Count; i++) Assert.NotEqual(retention[i - 1].Split(", ")[2], retention[i].Split(", ")[2]);

                // Every scheduled one is kept by id; leaving again first cancels them, so none is doubled.
                List<string> scheduled = Calls(Schedule);
                string[] ids = SavedIds();
                Assert.Equal(scheduled.Count, ids.Length);
                // A second pause first cancels every saved id in saved order, then schedules the
                // same number again.
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                Assert.Equal(ids.Select(id => Cancel + id + ")"), Calls(Cancel));
                Assert.Equal(scheduled.Count, SavedIds().Length);

                // Coming back cancels what is scheduled.
                ids = SavedIds();
                AndroidJavaObject.Recorded.Clear();
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(false));
                // Resuming cancels each saved id, schedules nothing and clears the saved list.
                Assert.Equal(ids.Select(id => Cancel + id + ")"), Calls(Cancel));
                Assert.Empty(Calls(Schedule));
                Assert.Empty(SavedIds());
            });
        }

        [Fact]
        public void WithFullEnergyOrTheTutorialUnfinishedLessIsScheduled()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                DailyChallengeController.RefillEnergyToMax();
                AndroidJavaObject.Recorded.Clear();
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                // With energy already full no energy reminder is scheduled, but the other
                // notifications still are.
                Assert.Empty(Delays(Localization.Get("PushEnergy")));
                Assert.NotEmpty(Calls(Schedule));

                // Left from inside a mission, the same.
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(false));
                MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);
                AndroidJavaObject.Recorded.Clear();
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                Assert.NotEmpty(Calls(Schedule));

                // A player still in the tutorial gets none.
                PersistentData.SetInt(TutorialManager.TUTORIAL_STEP, (int)TutorialManager.TutorialState.firstMissionFinished, false);
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(false));
                AndroidJavaObject.Recorded.Clear();
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                Assert.Empty(Calls(Schedule));
                Assert.Empty(SavedIds());
            });
        }
    }
}
