using System.Linq;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 13, survival: enemies keep coming until the survival count, coins for each kill, the result paid into the profile.</summary>
    public class SurvivalTests
    {
        /// <summary>A player past the tutorial launches the world's survival mission from the menu and starts it.</summary>
        private static GameRun StartSurvival()
        {
            GameRun first = GameRun.Start();
            first.Wait(30f);
            MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
            first.Quit();
            GameRun run = GameRun.Start(first.DataDir);
            run.Wait(30f);
            MissionPlay.Launch(run, MissionPlay.Harbor.survival[0]);
            Assert.Equal(ChallengeMission.Type.survival, MissionPlay.Current.missionType);
            return run;
        }

        private static string Progress()
        {
            foreach (UILabel l in MissionSceneBuilder.Hud.GetComponentsInChildren<UILabel>(true))
                if (l.name == SurvivalScene.ProgressLabel) return l.text;
            return null;
        }

        private static int CoinBursts() { return Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("SurvivalCoins(Clone)")); }

        [Fact]
        public void EnemiesComeUntilTheSurvivalCountAndTheKillsArePaid()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartSurvival();
                int perKill = MissionPlay.Harbor.survivalRewardForKills;
                TaskKill task = (TaskKill)MonoSingleton<ChallengeBalance>.instance.mainTask;
                Assert.Equal(20, task.amount);
                float coins = UserPreferences.SoftCurrency;
                int survivals = UserPreferences.LifeTimeSurvivals;

                // Three kills: a coin burst at each enemy hit, the HUD counts their coins.
                MissionEndTests.KillEnemies(run, 3, false);
                Assert.Equal(3, CoinBursts());
                Assert.Equal((3 * perKill).ToString(), Progress());

                // More soldiers keep coming after the level's own five enemies; the count ends the mission.
                MissionEndTests.KillEnemies(run, 20, false);
                Assert.True(task.IsDone());
                run.Wait(2f);
                MissionSuccessPopup popup = MissionPlay.Popup<MissionSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);
                run.Wait(8f);
                Assert.Equal(coins + 20 * perKill, UserPreferences.SoftCurrency);
                Assert.Equal(survivals + 1, UserPreferences.LifeTimeSurvivals);
            });
        }

        [Theory]
        [InlineData(4, true)]   // headshot kills add the headshot bonus
        [InlineData(2, false)]
        public void DyingEndsTheSurvivalAsAResultThatPaysTheKillsSoFar(int kills, bool headshots)
        {
            Isolated.Run(() =>
            {
                GameRun run = StartSurvival();
                int perKill = MissionPlay.Harbor.survivalRewardForKills;
                int bonus = headshots ? kills * DailyChallengeController.headshotBonus : 0;
                float coins = UserPreferences.SoftCurrency;
                MissionEndTests.KillEnemies(run, kills, headshots);
                Assert.Equal((kills * perKill + bonus).ToString(), Progress());

                // The player falls before the survival count: no failed screen, the result instead.
                PlayerManager.instance.PlayerDie(true);
                run.Wait(6f);
                Assert.Null(Program.FindActive("MissionFailedScreen"));
                MissionSuccessPopup popup = MissionPlay.Popup<MissionSuccessPopup>();
                Assert.True(popup != null && popup.gameObject.activeInHierarchy);
                run.Wait(8f);
                Assert.Equal(coins + kills * perKill + bonus, UserPreferences.SoftCurrency);
            });
        }
    }
}
