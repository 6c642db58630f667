using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Game.Tests
{
    /// <summary>Achievements: AchievementManager on the Play Games stand-in, AchievementsTab, AchievementView and its claim.</summary>
    public class AchievementsTests
    {
        private static IAchievement OnPlayGames(AchievementManager.AchievementKeys key)
        {
            IAchievement[] all = null;
            PlayGamesPlatform.Instance.LoadAchievements(a => all = a);
            return all.FirstOrDefault(a => a.id == AchievementManager.GetAchievementId(key));
        }

        private static int Steps(AchievementManager.AchievementKeys key)
        {
            PlayGamesAchievement a = OnPlayGames(key) as PlayGamesAchievement;
            return a == null ? 0 : a.currentSteps;
        }

        /// <summary>
        /// An unlock made while signed out is kept on the device and reported at the next sign-in;
        /// the tab shows it completed with its name, achieved description (the console's texts) and
        /// reward, which is claimed once; stars collected in play add steps to the stars achievements.
        /// </summary>
        [Theory]
        [InlineData(AchievementManager.AchievementKeys.tutorialCompleted, "Achievement3", 200, 0, "BOOT CAMP", "You finished the training.")]
        [InlineData(AchievementManager.AchievementKeys.harbourCompleted, "Achievement4", 0, 5, "HARBOR CLEARED", "You finished every harbor mission.")]
        [InlineData(AchievementManager.AchievementKeys.firstSpecialOpsCompleted, "Achievement6", 300, 0, "SPECIAL FORCES", "You finished a spec op.")]
        public void AnUnlockReachesPlayGamesAndItsRewardIsClaimedOnce(AchievementManager.AchievementKeys key, string view, int coins, int eagles, string name, string description)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                // Unlocked while signed out (the game keeps it under the achievement's key).
                ObscuredPrefs.SetInt(AchievementManager.GetAchievementPrefsKey(key), 100);
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                Assert.True(SocialManager.IsSignedIn);
                Assert.True(OnPlayGames(key).completed);
                StarBonusManager.StarsGathered += 7;
                Assert.Equal(7, Steps(AchievementManager.AchievementKeys.stars20));
                Assert.Equal(7, Steps(AchievementManager.AchievementKeys.stars500));

                float soft = UserPreferences.SoftCurrency, hard = UserPreferences.HardCurrency;
                RewardsRun.Type("wait 1");
                Assert.Equal("1", RewardsRun.Label("Marker_ProfileMenuButtonCount"));
                RewardsRun.Type("click OpenAchievements", "wait 0.5");
                Assert.False(RewardsRun.Active("AchievementsLoading"));
                Assert.Equal("1 / 1", RewardsRun.Label(view + "Progress"));
                Assert.Equal(name, RewardsRun.Label(view + "Name"));
                Assert.Equal(description, RewardsRun.Label(view + "Description"));
                Assert.Equal((coins > 0 ? coins : eagles).ToString(), RewardsRun.Label(view + "Reward"));
                Assert.True(RewardsRun.Active(view + "Claim"));
                // Achievements not reached yet are shown as secret, with no claim.
                Assert.Equal("SECRET", RewardsRun.Label("Achievement5Name"));
                Assert.False(RewardsRun.Active("Achievement5Claim"));

                RewardsRun.Type("click " + view + "Claim", "click " + view + "Claim", "wait 0.5");
                Assert.Equal(soft + coins, UserPreferences.SoftCurrency);
                Assert.Equal(hard + eagles, UserPreferences.HardCurrency);
                Assert.True(AchievementManager.HasClaimedAchievementReward(key));
                Assert.False(RewardsRun.Active(view + "Claim"));

                // Claimed stays claimed: a direct second claim pays nothing either.
                AchievementManager.ClaimAchievementReward(key);
                Assert.Equal(soft + coins, UserPreferences.SoftCurrency);
                Assert.Equal(hard + eagles, UserPreferences.HardCurrency);
                run.Quit();
            });
        }

        /// <summary>
        /// Kills in a mission raise the kills achievement's progress (shown with its name and
        /// unachieved description); stars up to the console's total complete the stars achievement,
        /// claimed once; the account's records outlive a restart.
        /// </summary>
        [Fact]
        public void StepsRaiseTheProgressTheTotalCompletesItAndTheRecordsOutliveARestart()
        {
            Isolated.Run(() =>
            {
                System.Environment.SetEnvironmentVariable("PLAYGAMES_DATA_DIR", GameRun.NewDataDir());
                GameRun run = RewardsRun.StartInMenu();
                MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);
                MissionEndTests.KillEnemies(run, 3, false);
                run.Wait(14f);
                RewardsRun.Type("click NextButton", "wait 3", "click MapBackButton");
                StarBonusManager.StarsGathered += 20;
                float soft = UserPreferences.SoftCurrency;
                RewardsRun.Type("click OpenAchievements", "wait 0.5");
                Assert.Equal("3 / 50", RewardsRun.Label("Achievement1Progress"));
                Assert.Equal("MARKSMAN", RewardsRun.Label("Achievement1Name"));
                Assert.Equal("Take out 50 enemies.", RewardsRun.Label("Achievement1Description"));
                Assert.Equal("20 / 20", RewardsRun.Label("Achievement2Progress"));
                RewardsRun.Type("click Achievement2Claim", "click Achievement2Claim", "wait 0.5");
                Assert.Equal(soft + 200, UserPreferences.SoftCurrency);
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                RewardsRun.Type("click OpenAchievements", "wait 0.5");
                Assert.Equal("3 / 50", RewardsRun.Label("Achievement1Progress"));
                Assert.Equal("23 / 100", RewardsRun.Label("Achievement2Progress"));
                run.Quit();
            });
        }

        /// <summary>
        /// Progress made while signed out (stars' steps, an unlock) stays on the device and is
        /// replayed once at the next sign-in; a reveal (0) does not unlock.
        /// </summary>
        [Fact]
        public void ProgressKeptWhileSignedOutIsReplayedOnceAtTheNextSignIn()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                ObscuredPrefs.SetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20), 12);
                ObscuredPrefs.SetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.metroCompleted), 0);
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                // The stored steps are moved into the cache at sign-in and sent with the next stars.
                StarBonusManager.StarsGathered += 1;
                Assert.Equal(13, Steps(AchievementManager.AchievementKeys.stars20));
                Assert.Equal(1, Steps(AchievementManager.AchievementKeys.stars100));
                Assert.Equal(0, ObscuredPrefs.GetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20), -1));
                Assert.NotNull(OnPlayGames(AchievementManager.AchievementKeys.metroCompleted));
                Assert.False(OnPlayGames(AchievementManager.AchievementKeys.metroCompleted).completed);
                run.Quit();

                // Not again on the next start.
                run = RewardsRun.StartInMenu(run.DataDir);
                StarBonusManager.StarsGathered += 1;
                Assert.Equal(1, Steps(AchievementManager.AchievementKeys.stars20));
                run.Quit();
            });
        }
    }
}
