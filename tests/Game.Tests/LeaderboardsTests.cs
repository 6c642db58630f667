/*
 * Tests the leaderboards by driving a game run into the rewards menu, posting scores, and reading
 * the rows each board lists. Scores are posted by winning missions or by calling
 * LeaderboardManager directly. Rows collects a board's LeaderboardScoreView rows and turns each
 * into one string, and Win plays one harbor mission to its end. Each test runs inside Isolated.Run
 * and quits its run when done.
 */
using System.Collections.Generic;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Leaderboards: ScoreManager posting through LeaderboardManager, LeaderboardsTab, LeaderboardView, LeaderboardScoresDownloader.</summary>
    public class LeaderboardsTests
    {
        /// <summary>The rows a board lists, top to bottom: place, name, score, rank tag.</summary>
        private static List<string> Rows(string board)
        {
            List<LeaderboardScoreView> rows = new List<LeaderboardScoreView>();
            foreach (LeaderboardScoreView row in Program.FindActive(board + "Content").GetComponentsInChildren<LeaderboardScoreView>())
                rows.Add(row);
            // Sorts by descending local y so the highest row comes first; a row at y=0 precedes
            // one at y=-40.
            rows.Sort((a, b) => b.transform.localPosition.y.CompareTo(a.transform.localPosition.y));
            // For example "1. YOU 6 2" is place "1.", name "YOU", score 6 and rank tag 2.
            return rows.ConvertAll(r => r.placeLabel.text + " " + r.nameLabel.text + " " + r.scoreLabel.text + " " + r.rankLevelLabel.text);
        }

        private static void Win(GameRun run, bool headshots)
        {
            MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);
            MissionEndTests.KillEnemies(run, 3, headshots);
            // The wait lets the mission's end pass before the caller clicks on.
            run.Wait(14f);
        }

        [Fact]
        public void ScoresPostedAtTheMissionsEndAreListedOnTheirBoards()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                UserPreferences.XpCount = 12;   // rank 2: the score is tagged with it
                Win(run, true);
                // Each win kills three enemies, and only the first counts headshots, so the totals
                // are 6 kills and 3 headshots.
                Win(run, false);
                Assert.Equal(6, UserPreferences.LifetimeKills);
                Assert.Equal(3, UserPreferences.LifetimeHeadshots);

                RewardsRun.Type("click NextButton", "wait 3", "click MapBackButton", "click OpenLeaderboards", "wait 1");
                Assert.False(RewardsRun.Active("LoadingCircle"));
                Assert.Equal("KILLS", RewardsRun.Label("LeaderboardName"));
                // Both kills boards list the lifetime total of 6, tagged with rank 2 from the XP
                // set above.
                Assert.Equal(new[] { "1. YOU 6 2" }, Rows("DailyBoard"));
                Assert.Equal(new[] { "1. YOU 6 2" }, Rows("LifetimeBoard"));

                // The other board, and around again both ways.
                RewardsRun.Type("click NextLeaderboard", "wait 0.5");
                // NextLeaderboard steps from kills to headshots, and its next press wraps back to
                // kills.
                Assert.Equal("HEADSHOTS", RewardsRun.Label("LeaderboardName"));
                Assert.Equal(new[] { "1. YOU 3 2" }, Rows("LifetimeBoard"));
                RewardsRun.Type("click NextLeaderboard", "wait 0.5");
                Assert.Equal("KILLS", RewardsRun.Label("LeaderboardName"));
                // PreviousLeaderboard wraps the other way, from kills back to headshots.
                RewardsRun.Type("click PreviousLeaderboard", "wait 0.5");
                Assert.Equal("HEADSHOTS", RewardsRun.Label("LeaderboardName"));

                // Friends only: the toggles swap; the local player is still listed.
                RewardsRun.Type("click FriendsToggle", "wait 0.5");
                // With friends only on, the global toggle is the one shown.
                Assert.True(RewardsRun.Active("GlobalToggle"));
                Assert.False(RewardsRun.Active("FriendsToggle"));
                Assert.Equal(new[] { "1. YOU 3 2" }, Rows("DailyBoard"));
                run.Quit();
            });
        }

        /// <summary>The platform account keeps its boards: after a restart they list the score before any new post.</summary>
        [Fact]
        public void ABoardOutlivesARestart()
        {
            Isolated.Run(() =>
            {
                // A new data directory for the platform account; the restart below passes
                // run.DataDir so the second run reads the same storage.
                System.Environment.SetEnvironmentVariable("PLAYGAMES_DATA_DIR", GameRun.NewDataDir());
                GameRun run = RewardsRun.StartInMenu();
                LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, 40);
                run.Quit();
                run = RewardsRun.StartInMenu(run.DataDir);
                RewardsRun.Type("click OpenLeaderboards", "wait 1");
                // The 40 posted before the quit is listed even though the second run posted
                // nothing.
                Assert.Equal(new[] { "1. YOU 40 1" }, Rows("LifetimeBoard"));
                run.Quit();
            });
        }

        /// <summary>A board keeps the player's best: a lower score posted later does not replace it; each board keeps its own.</summary>
        [Theory]
        [InlineData(40, 25, "40")]
        [InlineData(25, 40, "40")]
        public void ABoardListsThePlayersBestScore(int first, int second, string listed)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                // The two cases post the higher score first, then the lower one first; both must
                // list 40.
                LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, first);
                LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, second);
                // The headshots board gets its own score, checked after NextLeaderboard, so posts
                // to one board do not mix with the other.
                LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeHeadshots, 7);
                RewardsRun.Type("click OpenLeaderboards", "wait 1");
                Assert.Equal(new[] { "1. YOU " + listed + " 1" }, Rows("LifetimeBoard"));
                RewardsRun.Type("click NextLeaderboard", "wait 0.5");
                Assert.Equal(new[] { "1. YOU 7 1" }, Rows("LifetimeBoard"));
                run.Quit();
            });
        }
    }
}
