using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ranks and XP: RanksDefinition, RanksScreenController, the rank-up rewards.</summary>
    public class RanksTests
    {
        // The host's ranks: recruit 0, private 10, corporal 30 (gives the ak-47), sergeant 70, lieutenant 150.

        private static float Progress { get { return Program.FindActive("RanksScreenProgress").GetComponent<UIProgressBar>().value; } }

        /// <summary>A label of the mission success popup's XP view.</summary>
        private static string XpView(string label)
        {
            foreach (UILabel l in MissionPlay.Popup<MissionSuccessPopup>().GetComponentsInChildren<UILabel>())
                if (l.name == label) return l.text;
            return null;
        }

        private static void WinFirstMission(GameRun run)
        {
            MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);   // 10 XP
            MissionEndTests.KillEnemies(run, 3, true);
            run.Wait(14f);
        }

        /// <summary>
        /// XP from a won mission crosses a threshold: the rank goes up, its reward is paid (energy,
        /// a grenade, and the rank's gun, or its eagles when the gun is owned already), once: the
        /// replayed mission gives no XP and no second reward. The rank screen shows the new rank.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void XpFromAMissionRaisesTheRankAndItsRewardIsPaidOnce(bool gunOwned)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                WeaponItem gun = PersistentAssets.instance.ranks.GetGunReward(2);
                UserPreferences.XpCount = 25;
                UserPreferences.Grenades = 0;
                if (gunOwned) PersistentDataAccessors.AddItemFree(gun, 1);
                RewardsRun.Type("click OpenRanks", "wait 0.5");
                Assert.Equal("RANK 2", RewardsRun.Label("RanksScreenLevel"));
                Assert.Equal("PRIVATE", RewardsRun.Label("RanksScreenName"));
                Assert.Equal("25/30 [E7B008]XP", RewardsRun.Label("RanksScreenXp"));
                Assert.Equal(0.75f, Progress, 3);
                RewardsRun.Type("click ranksBack");
                float eagles = UserPreferences.HardCurrency;
                DailyChallengeController.UseEnergy(3);
                Assert.False(DailyChallengeController.HasMaxEnergy());

                WinFirstMission(run);
                Assert.Equal(35, UserPreferences.XpCount);
                Assert.Equal(2, UserPreferences.UserRank);
                Assert.Equal(1, UserPreferences.Grenades);
                Assert.True(DailyChallengeController.HasMaxEnergy());
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(gun));
                Assert.Equal(eagles + (gunOwned ? 4f : 0f), UserPreferences.HardCurrency);
                Assert.Equal(1, UserPreferences.LifeTimeBoxesOpened);

                RewardsRun.Type("click NextButton", "wait 3");
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                RewardsRun.Type("click MapBackButton", "click OpenRanks", "wait 0.5");
                Assert.Equal("RANK 3", RewardsRun.Label("RanksScreenLevel"));
                Assert.Equal("CORPORAL", RewardsRun.Label("RanksScreenName"));
                Assert.Equal("35/70 [E7B008]XP", RewardsRun.Label("RanksScreenXp"));
                Assert.Equal(0.125f, Progress, 3);

                // The finished mission again: no XP, no rank-up, nothing paid twice; the success popup's
                // XP view shows the new rank and its threshold.
                DailyChallengeController.UseEnergy(3);
                WinFirstMission(run);
                Assert.False(DailyChallengeController.HasMaxEnergy());
                Assert.Equal(35, UserPreferences.XpCount);
                Assert.Equal("LEVEL 3", XpView("RankName"));
                Assert.Equal("35 / 70", XpView("Experience"));
                Assert.Equal(1, UserPreferences.Grenades);
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(gun));
                Assert.Equal(1, UserPreferences.LifeTimeBoxesOpened);
                run.Quit();
            });
        }

        /// <summary>The rank screen at and around the thresholds: level, name, XP against the next threshold, the bar within the rank (full at the last rank).</summary>
        [Theory]
        [InlineData(0, 1, "RECRUIT", "0/10", 0f)]
        [InlineData(9, 1, "RECRUIT", "9/10", 0.9f)]
        [InlineData(10, 2, "PRIVATE", "10/30", 0f)]
        [InlineData(69, 3, "CORPORAL", "69/70", 0.975f)]
        [InlineData(150, 5, "LIEUTENANT", "150/150", 1f)]
        [InlineData(900, 5, "LIEUTENANT", "900/150", 1f)]
        public void TheRankScreenShowsTheRankOfTheSavedXp(int xp, int level, string name, string xpText, float progress)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                UserPreferences.XpCount = xp;
                RewardsRun.Type("click OpenRanks", "wait 0.5");
                Assert.Equal("RANK " + level, RewardsRun.Label("RanksScreenLevel"));
                Assert.Equal(name, RewardsRun.Label("RanksScreenName"));
                Assert.Equal(xpText + " [E7B008]XP", RewardsRun.Label("RanksScreenXp"));
                Assert.Equal(progress, Progress, 3);
                Assert.Equal(level - 1, UserPreferences.UserRank);
                run.Quit();
            });
        }

        /// <summary>The first start after an app update grants the guns of the ranks the saved profile holds.</summary>
        [Fact]
        public void AfterAnAppUpdateTheGunOfTheRankHeldIsGranted()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                WeaponItem gun = PersistentAssets.instance.ranks.GetGunReward(2);
                UserPreferences.XpCount = 40;
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(Initialization.BUNDLE_VERSION_CODE_KEY, CurrentBundleVersion.bundleVersionCode - 1);
                run.Quit();
                Assert.False(PersistentDataAccessors.ItemIsBought(gun));
                RewardsRun.StartInMenu(run.DataDir);
                Assert.True(PersistentDataAccessors.ItemIsBought(gun));
            });
        }
    }
}
