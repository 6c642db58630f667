using System.Linq;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Survival: enemies keep coming until the survival count, coins for each kill, the result paid into the profile.</summary>
    public class SurvivalTests
    {
        /// <summary>A player past the tutorial opens the world's survival on the mission map, starts it (2 energy) and OKs the briefing.</summary>
        private static GameRun StartSurvival()
        {
            GameRun run = MenuPlay.Start();
            MenuPlay.OpenMission(run, "harbor_survival");
            run.Click(MissionMapScene.StartButton);
            run.Wait(3f);
            Assert.Equal("Harbor", GameRun.ActiveScene);
            Assert.Equal(ChallengeMission.Type.survival, MissionPlay.Current.missionType);
            Assert.Equal(6, DailyChallengeController.GetCurrentEnergy());  // 8 less the survival's 2
            run.Click("BriefingOkButton");
            run.Wait(0.5f);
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

                // Three kills: a coin burst at each kill, the HUD counts their coins.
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

        [Fact]
        public void OnlyTheKillingHitOnAnEnemyBurstsCoinsAndCountsThem()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartSurvival();
                run.Wait(4f);  // the first soldiers at their shooting spots
                Enemy enemy = MissionTouch.EnemyAt(-3f);
                Vector3 at = enemy.transform.position + enemy.centerOffset;
                EnemyHitHelpers.HitEnemyLogic(enemy, 1f, at, false);
                EnemyHitHelpers.HitEnemyLogic(enemy, 1f, at, false);
                run.Wait(0.25f);
                Assert.True(enemy.alive);
                Assert.Equal(0, CoinBursts());
                Assert.Equal("0", Progress());

                EnemyHitHelpers.HitEnemyLogic(enemy, 100000f, at, false);
                run.Wait(0.25f);
                Assert.Equal(1, CoinBursts());
                Assert.Equal(MissionPlay.Harbor.survivalRewardForKills.ToString(), Progress());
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
                // The result's title and its rows: the waves, not the mission's stars.
                Assert.Equal(new[] { "YOUR RESULT", "WAVE 1", "WAVE 3" },
                    System.Array.ConvertAll(new[] { "MissionCompleteLabel", "CompleteName", "HealthName" }, n => Program.FindActive(n).GetComponent<UILabel>().text));
            });
        }
    }
}
