using System;
using System.Linq;
using Galnovia;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Server time: GetTimeStamp with no time server reachable, LocalOrServerTime, the timers on it.</summary>
    public class ServerTimeTests
    {
        const string Request = "WWW request (no network here): http://127.0.0.1:8080/timestamp";

        [Fact]
        public void WithNoTimeServerTheGameKeepsAskingAndItsTimersRunOnLocalTime()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                GetTimeStamp time = MonoSingleton<GetTimeStamp>.instance;

                // Asked at the address its setting names, on this machine, and again every second after a failure.
                int asked = run.Log.Count(l => l == Request);
                Assert.True(asked >= 10, "time server asked " + asked + " times");
                run.Wait(5f);
                Assert.InRange(run.Log.Count(l => l == Request) - asked, 4, 6);

                Assert.False(time.IsSync);
                Assert.Equal(-1, time.RawTimeStamp);
                Assert.False(DailyChallengeController.isSync);
                Assert.InRange((DateTime.Now - time.Now).TotalSeconds, -1, 3);

                // What waits for a synced clock does not run.
                bool ran = false;
                Assert.False(((System.Action)(() => ran = true)).InvokeNoMoreOftenThan("jobs18.test", TimeSpan.FromMinutes(1)));
                Assert.False(((System.Action)(() => ran = true)).InvokeDaily("jobs18.daily"));
                Assert.False(ran);

                // The free crate timer starts on local time, with no server stamp kept.
                DailyRewardController.SaveDailyTime();
                Assert.InRange(DailyRewardController.SecondsTillNextDailyReward, 14398, 14400);
                Assert.False(PersistentData.HasKey("dailyRewardTimeServer"));
                Assert.InRange(PersistentData.GetLong("dailyRewardTimeLocal") - DailyChallengeController.localTime, -2, 0);
                Assert.False(DailyRewardController.CheckDaily());

                // The energy refill timer likewise.
                DailyChallengeController.RefillEnergyToMax();
                DailyChallengeController.UseEnergy(1);
                Assert.InRange(DailyChallengeController.GetTimeUntilNextEnergy(), DailyChallengeController.oneEnergyRefillTimeInMinutes * 60 - 2, DailyChallengeController.oneEnergyRefillTimeInMinutes * 60);
                Assert.Equal(DailyChallengeController.GetNextEnergyTime(), long.Parse(PersistentData.GetString("nextEnergyTimeLocal", "0", PersistentData.StartTrackMode.notEncrypted)));
                DailyChallengeController.RefillEnergyToMax();
            });
        }

        [Theory]
        [InlineData(-3600, 3600)]   // saved an hour ago
        [InlineData(0, 0)]
        [InlineData(600, 0)]        // the clock was turned back: never below zero
        public void LocalOrServerTimeMeasuresFromTheSavedLocalStamp(long savedOffset, long expectedWait)
        {
            Isolated.Run(() =>
            {
                SettingsTests.StartInMenu(open: false);
                LocalOrServerTime timer = new LocalOrServerTime("jobs18.local", "jobs18.server");
                timer.SaveTimeStamp();
                Assert.False(PersistentData.HasKey("jobs18.server"));
                Assert.InRange(timer.WaitTime, 0, 1);

                // A stamp saved by an earlier run (read fresh), and a server stamp that is ignored while unsynced.
                PersistentData.SetLong("jobs18.local", DailyChallengeController.localTime + savedOffset, true);
                PersistentData.SetLong("jobs18.server", 1, true);
                LocalOrServerTime later = new LocalOrServerTime("jobs18.local", "jobs18.server");
                Assert.InRange(later.WaitTime, expectedWait, expectedWait + 1);

                later.ResetTimeStamps();
                Assert.InRange(later.WaitTime, DailyChallengeController.localTime - 1, DailyChallengeController.localTime);
            });
        }

        [Theory]
        [InlineData("10:07:00", "10:05:00", "10:10:00", "10:05:00")]
        [InlineData("10:05:00", "10:05:00", "10:10:00", "10:05:00")]   // an exact slot still ceils to the next one
        [InlineData("10:07:30", "10:05:00", "10:10:00", "10:10:00")]   // half way rounds up
        public void TimeSlotsFloorCeilAndRound(string at, string floor, string ceiling, string round)
        {
            Isolated.Run(() =>
            {
                DateTime day = new DateTime(2026, 12, 14);
                DateTime t = day + TimeSpan.Parse(at);
                TimeSpan five = TimeSpan.FromMinutes(5);
                Assert.Equal(day + TimeSpan.Parse(floor), GetTimeStamp.Floor(t, five));
                Assert.Equal(day + TimeSpan.Parse(ceiling), GetTimeStamp.Ceiling(t, five));
                Assert.Equal(day + TimeSpan.Parse(round), GetTimeStamp.Round(t, five));
            });
        }
    }
}
