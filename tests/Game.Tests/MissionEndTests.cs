using System.Collections.Generic;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The end of a mission, won (tasks, stars, coins, XP, rank-up) or lost (the failed screen), and back to the menu.</summary>
    public class MissionEndTests
    {
        /// <summary>Hits every enemy of the running waves with a killing shot (the hit logic a bullet reaches) until count kills are made.</summary>
        internal static void KillEnemies(GameRun run, int count, bool headshots)
        {
            for (int guard = 0; ScoreManager.Instance.KillCount < count && guard < 200; guard++)
            {
                foreach (Enemy e in MissionPlay.LivingEnemies())
                {
                    if (ScoreManager.Instance.KillCount >= count) break;
                    Vector3 at = e.transform.position + e.centerOffset;
                    if (headshots) EnemyHitHelpers.HeadshotHitEnemyLogic(e, 100000f, at);
                    else EnemyHitHelpers.HitEnemyLogic(e, 100000f, at, false);
                }
                run.Wait(0.25f);
            }
            Assert.Equal(count, ScoreManager.Instance.KillCount);
        }

        [Fact]
        public void KillingTheTaskEnemiesWinsTheMissionPaysItAndReturnsToTheMenu()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(0, 0, () => UserPreferences.XpCount = 12);
                ChallengeMission mission = MissionPlay.Current;
                float coins = UserPreferences.SoftCurrency;
                TaskKill task = (TaskKill)MonoSingleton<ChallengeBalance>.instance.mainTask;
                Assert.Equal(3, task.Remains());

                KillEnemies(run, 3, true);
                Assert.True(task.IsDone());
                run.Wait(2f);

                // The success popup: the main reward, the kills and the two bonus stars paid into the profile.
                MissionSuccessPopup popup = MissionPlay.Popup<MissionSuccessPopup>();
                Assert.NotNull(popup);
                Assert.True(popup.gameObject.activeInHierarchy);
                Assert.True(mission.HasStarComplete);
                Assert.True(mission.HasStarHeadshots);  // 3 headshots of 3 kills
                int healthStar = mission.HasStarHealth ? 1 : 0;
                int expected = 100 + 3 * MissionPlay.Harbor.rewardForKillsInMissions + 100 * (1 + healthStar);
                Assert.Equal(coins + expected, UserPreferences.SoftCurrency);
                Assert.Equal(2 + healthStar, mission.StarsTaken);

                // The stars fill, then the XP is added (no rank-up from 12 to 22) and Next appears;
                // the counters show the total paid and the stars' percentages. With every star
                // taken, Retry is not offered.
                run.Wait(8f);
                Assert.Equal(22, UserPreferences.XpCount);
                Assert.True(mission.Finished);
                Assert.True(Program.FindActive("NextButton") != null);
                Assert.Null(Program.FindActive("RetryButton"));
                Assert.False(SettingsTests.Active("OpenBox"));  // no rank-up, no prize: no box
                Assert.Equal(expected.ToString(), Program.FindActive("PlusCoinValue").GetComponent<UILabel>().text);
                Assert.Equal("100%", Program.FindActive("Headshots").GetComponent<UILabel>().text);

                run.Click("NextButton");
                run.Wait(3f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Equal("worldView", MonoSingleton<UIMap>.instance.CurrentView);
                Assert.Null(MissionPlay.Popup<MissionSuccessPopup>());
                Assert.Equal(coins + expected, UserPreferences.SoftCurrency);

                // Played again, the finished mission pays a tenth of its reward, the kills, and no XP.
                coins = UserPreferences.SoftCurrency;
                MissionPlay.Launch(run, mission);
                KillEnemies(run, 3, false);
                run.Wait(10f);
                Assert.Equal(coins + 10 + 3 * MissionPlay.Harbor.rewardForKillsInMissions, UserPreferences.SoftCurrency);
                Assert.Equal(22, UserPreferences.XpCount);
            });
        }

        [Fact]
        public void WithAStarMissingRetryIsOfferedAndPlaysTheMissionAgain()
        {
            Isolated.Run(() =>
            {
                // The second mission, won with body shots only: no headshot star.
                GameRun run = MissionPlay.Start(0, 1);
                ChallengeMission mission = MissionPlay.Current;
                KillEnemies(run, 4, false);
                run.Wait(10f);
                Assert.False(mission.HasStarHeadshots);
                Assert.Equal("0%", Program.FindActive("Headshots").GetComponent<UILabel>().text);
                Assert.NotNull(Program.FindActive("NextButton"));

                run.Click("RetryButton");
                run.Wait(2f);
                Assert.Equal("Harbor", GameRun.ActiveScene);
                Assert.Null(MissionPlay.Popup<MissionSuccessPopup>());
                Assert.Same(mission, MissionPlay.Current);
                Assert.Equal(0, ScoreManager.Instance.KillCount);
                Assert.True(mission.Finished);
                run.Click("BriefingOkButton");
                run.Wait(0.5f);
                Assert.NotNull(Program.FindActive("PauseButton"));
            });
        }

        [Fact]
        public void CrossingARankGivesTheRankUpRewardAfterTheXp()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(0, 0, () => UserPreferences.XpCount = 25);
                KillEnemies(run, 3, true);
                run.Wait(14f);

                // 25 + 10 crosses 30 (rank 2): the XP is stored with the scheduled rank-up reward,
                // and the box opens over the success popup with the new rank's texts.
                Assert.Equal(35, UserPreferences.XpCount);
                Assert.Equal(2, PersistentAssets.instance.ranks.GetRank(UserPreferences.XpCount));
                Assert.True(MissionPlay.Popup<MissionSuccessPopup>().gameObject.activeInHierarchy);
                Assert.Equal("RANK 3", RewardsRun.Label("RankUpMessage"));
                Assert.Equal("You are now CORPORAL!", RewardsRun.Label("RankUpDescription"));

                // OPEN reveals the first reward, each COLLECT the next; the last one closes the box.
                RewardsRun.Type("click OpenBox", "wait 2.5");
                List<string> shown = new List<string> { RewardsRun.Label("RewardName") };
                for (int i = 0; i < 2; i++)
                {
                    RewardsRun.Type("click CollectReward", "wait 0.5");
                    shown.Add(RewardsRun.Label("RewardName"));
                }
                Assert.Equal(new[] { "[E7B008]100%[-] ENERGY", "[E7B008]+1[-] Grenade", PersistentAssets.instance.ranks.GetGunReward(2).LocalizedName.ToUpper() }, shown);
                RewardsRun.Type("click CollectReward", "wait 0.5");
                Assert.False(SettingsTests.Active("OpenBox"));

                run.Click("NextButton");
                run.Wait(3f);
                Assert.Equal("worldView", MonoSingleton<UIMap>.instance.CurrentView);
            });
        }

        [Theory]
        [InlineData("death")]
        [InlineData("hostage")]
        [InlineData("enemy")]
        public void ALostMissionShowsTheFailedScreenPaysTheKillsAndQuitsToTheMenu(string cause)
        {
            Isolated.Run(() =>
            {
                // Metro: the early harbor missions never let the player die.
                GameRun run = MissionPlay.Start(1, 0);
                ChallengeMission mission = MissionPlay.Current;
                KillEnemies(run, 2, true);
                float coins = UserPreferences.SoftCurrency;

                PlayerManager pm = PlayerManager.instance;
                if (cause == "death") pm.playerHealth.TakeDamage(100000f, Vector3.zero);
                else if (cause == "hostage") pm.HostageKilled();
                else pm.PlayerMissionFailed();

                MissionFailedScreen screen = pm.missionFailedScreen;
                run.Wait(1f);
                Assert.False(screen.gameObject.activeSelf);  // shown after missionFailedScreenDelay
                run.Wait(1f);
                Assert.True(screen.gameObject.activeInHierarchy);
                Assert.Null(MissionPlay.Popup<MissionSuccessPopup>());

                // The screen's clip pays per kill and per headshot, then opens the buttons.
                run.Wait(1.5f);
                int reward = 2 * MissionPlay.Metro.rewardForKillsInMissions + 2 * DailyChallengeController.headshotBonus;
                Assert.Equal(coins + reward, UserPreferences.SoftCurrency);
                Assert.True(Program.FindActive("QuitButton").GetComponent<BoxCollider>().enabled);
                run.Wait(1f);
                Assert.Equal(reward.ToString(), Program.FindActive("FailedCoins").GetComponent<UILabel>().text);  // counted up on the screen
                Assert.False(mission.Finished);
                Assert.False(mission.HasStarComplete);

                run.Click("QuitButton");
                run.Wait(3f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Equal(MissionPlay.Metro.missionViewName, MonoSingleton<UIMap>.instance.CurrentView);
                Assert.Equal(coins + reward, UserPreferences.SoftCurrency);
                // With the challenge reset, a task end heard later finds no main-task check left behind.
                Evt.Dispatch("ChallengeTaskFinished");
            });
        }

        [Theory]
        // limit, below limit, played seconds, paused seconds, done
        [InlineData(60f, true, 40f, 0f, true)]
        [InlineData(60f, true, 70f, 0f, false)]
        [InlineData(60f, true, 40f, 50f, true)]   // time paused is not counted
        [InlineData(30f, false, 40f, 0f, true)]   // "at least" variant
        public void MissionTimeCountsPlayedTimeOnlyUpToTheFinish(float limit, bool below, float played, float paused, bool done)
        {
            Isolated.Run(() =>
            {
                GameRun run = GameRun.Start();
                TaskMissionTime task = ScriptableObject.CreateInstance<TaskMissionTime>();
                task.maxMissionTime = limit;
                task.timeBelowLimit = below;
                task.Reset();
                task.OnEnter();
                Assert.False(task.IsDone());  // not started

                Evt.Dispatch("ChallengeStarted");
                run.Wait(played / 2f);
                Evt.Dispatch("ChallengePaused");
                run.Wait(paused);
                Evt.Dispatch("ChallengeResumed");
                run.Wait(played / 2f);
                Evt.Dispatch("ChallengeFinished");
                Assert.InRange(task.Remains(), (int)played - 1, (int)played);
                Assert.Equal(done, task.IsDone());

                // After the finish the clock stands still.
                run.Wait(100f);
                Assert.InRange(task.Remains(), (int)played - 1, (int)played);
                task.OnExit();
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RescueTaskCountsRescuesAndAChallengeTaskReportsItsEnd(bool challengeTask)
        {
            Isolated.Run(() =>
            {
                GameRun.Start();
                TaskRescue task = ScriptableObject.CreateInstance<TaskRescue>();
                task.challengeTask = challengeTask;
                task.increaseAmount = 2;
                task.amount = 2;
                task.Reset();
                int finished = 0;
                EvtDelegate onFinished = () => finished++;
                Evt.Register("ChallengeTaskFinished", onFinished);
                task.OnEnter();

                Evt.Dispatch("TaskRescueEvent");
                Assert.False(task.IsDone());
                Assert.Equal(1, task.Remains());
                Evt.Dispatch("TaskRescueEvent");
                Assert.True(task.IsDone());
                Assert.Equal(challengeTask ? 1 : 0, finished);

                // A plain task stops listening once done; a challenge task goes on counting.
                Evt.Dispatch("TaskRescueEvent");
                Assert.Equal(challengeTask ? 1 : 0, task.GetAmount());
                Evt.Unregister("ChallengeTaskFinished", onFinished);
                task.OnExit();
            });
        }
    }
}
