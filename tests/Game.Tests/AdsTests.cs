using System.Linq;
using System.Reflection;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ads: rewarded videos (eagles, energy), interstitials as the code paces them, the failure paths.</summary>
    public class AdsTests
    {
        internal static GameRun StartInMenu(float eagles = 0f, System.Action saved = null)
        {
            return SettingsTests.StartInMenu(null, SettingsTests.Saved(() =>
            {
                UserPreferences.HardCurrency = eagles;
                if (saved != null) saved();
            }), open: false);
        }

        /// <summary>The free-eagles button's video: clicked, then time for the popups and the ad's callbacks.</summary>
        internal static void WatchEaglesVideo(GameRun run)
        {
            run.Click("FreeEaglesButton");
            run.Wait(2f);
        }

        internal static int Recorded(string answersCall)
        {
            lock (Fabric.Answers.Answers.Recorded)
                return Fabric.Answers.Answers.Recorded.Count(c => c == "LogCustom(" + answersCall + ")");
        }

        /// <summary>The shown MenuTutorialPopup's title (without its colour markup) and text; null when none is shown.</summary>
        internal static string[] MenuPopup()
        {
            MenuTutorialPopup popup = Object.FindObjectsOfType<MenuTutorialPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
            if (popup == null) return null;
            string title = popup.title.GetComponent<UILabel>().text;
            if (title.StartsWith("[")) title = title.Substring(title.IndexOf(']') + 1);
            UILabel text = popup.description.gameObject.activeSelf ? popup.description.GetComponent<UILabel>() : popup.shortDescription.GetComponent<UILabel>();
            return new[] { title, text.text };
        }

        internal static void ClickMenuPopup(GameRun run, bool ok)
        {
            MenuTutorialPopup popup = Object.FindObjectsOfType<MenuTutorialPopup>().First(p => p.gameObject.activeInHierarchy);
            UICamera.Notify(ok ? popup.okButton : popup.cancelButton, "OnClick", null);
            run.Wait(2f);
        }

        [Fact]
        public void ARewardedVideoForEaglesPaysOneEagleOncePerVideo()
        {
            string dataDir = Isolated.Run(() =>
            {
                GameRun run = StartInMenu(eagles: 3f);
                // The menu preloaded a video once the tutorial was passed.
                Assert.Equal(1, Recorded("Rewarded Ad Loaded"));

                WatchEaglesVideo(run);
                Assert.Equal(4f, UserPreferences.HardCurrency);
                Assert.Equal(new[] { "REWARD", "Eagles received: 1" }, StoreTests.Shown<ConfirmMonit>());
                Assert.Equal(1, Recorded("Rewarded Ad Displayed"));
                Assert.Equal(1, Recorded("Rewarded Ad Bonus"));
                // The advert popup is gone again and the next video is preloaded after the reward.
                Assert.False(AdvertPopup.instance.gameObject.activeSelf);
                Assert.Equal(2, Recorded("Rewarded Ad Loaded"));

                // A second video (once the notice is closed: ads wait behind popups) pays once more, no more.
                run.Click("confirmButton");
                WatchEaglesVideo(run);
                Assert.Equal(5f, UserPreferences.HardCurrency);
                Assert.Equal(2, Recorded("Rewarded Ad Bonus"));
                // Each load's timeout was stopped when the video opened: nothing fails later.
                run.Wait(35f);
                Assert.Equal(0, Fabric.Answers.Answers.Recorded.Count(c => c.StartsWith("LogCustom(Rewarded Ad Failed")));
                Assert.Equal(5f, UserPreferences.HardCurrency);

                run.Quit();
                return run.DataDir;
            });

            // Kept in the profile.
            Isolated.Run(() =>
            {
                SettingsTests.StartInMenu(dataDir, open: false);
                Assert.Equal(5f, UserPreferences.HardCurrency);
            });
        }

        [Fact]
        public void WithoutInternetTheVideoFailsAndNothingIsPaid()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu(eagles: 3f);
                EngineLoop.SetInternetReachability(NetworkReachability.NotReachable);

                WatchEaglesVideo(run);
                Assert.Equal(3f, UserPreferences.HardCurrency);
                Assert.Equal(0, Recorded("Rewarded Ad Displayed"));
                Assert.Equal(1, Recorded("Rewarded Ad Failed To Load, message: No internet connection"));
                // The advert popup tells of the missing connection (the button's "no video" notice waits behind it).
                Assert.Equal("NO INTERNET", StoreTests.Shown<ConfirmMonit>()[0]);
                Assert.False(AdvertPopup.instance.gameObject.activeSelf);

                run.Click("confirmButton");
                run.Wait(1f);
                Assert.Equal(new[] { "REWARD", "No video right now. Try again later." }, StoreTests.Shown<ConfirmMonit>());
                run.Click("confirmButton");

                // Back online, the next try plays and pays.
                EngineLoop.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
                WatchEaglesVideo(run);
                Assert.Equal(4f, UserPreferences.HardCurrency);
            });
        }

        [Fact]
        public void LowEnergyInTheMenuOffersAVideoThatGivesTwoEnergy()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu();
                int max = DailyChallengeController.GetMaxEnergy();
                Frames.OnMainThread(DailyChallengeController.UseAllEnergy);

                // A view shown after the start delay: the offer comes up.
                run.Click("PlayButton");
                run.Wait(2f);
                Assert.Equal(new[] { "FREE ENERGY", "Watch a video to get 2 energy." }, MenuPopup());

                // Watched: two energy, and since energy is still below the maximum, the next offer.
                ClickMenuPopup(run, ok: true);
                Assert.Equal(AdvertSpecialOffert.NUM_ENERGY_FOR_ADVERT, DailyChallengeController.GetCurrentEnergy());
                Assert.Equal("FREE ENERGY", MenuPopup()[0]);
                Assert.StartsWith("You got free energy!", MenuPopup()[1]);

                // "Later" starts the cooldown: no offer on the next views.
                ClickMenuPopup(run, ok: false);
                Assert.Null(MenuPopup());
                run.Click("BackButton");
                run.Wait(2f);
                Assert.Null(MenuPopup());
                Assert.True(max > 2 * AdvertSpecialOffert.NUM_ENERGY_FOR_ADVERT);
            });
        }

        [Fact]
        public void AWatchVideoTaskCountsEveryRewardedVideoAndItsGoButtonPlaysOneForAnEagle()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu(eagles: 3f);
                // Nothing in the daily task draw makes this task (see the report); made here as the manager would.
                WatchVideoAdDailyTask task = new WatchVideoAdDailyTask(90, new EaglesDailyTaskReward(2), 2);
                Frames.OnMainThread(task.RegisterIncrementEvents);
                Assert.Equal("Watch 2 videos", task.Description);

                WatchEaglesVideo(run);
                Assert.Equal(1, task.CurrentStep);
                Assert.False(task.IsCompleted);
                run.Click("confirmButton");

                // The task's own button: a video paying one eagle, and the second step.
                Frames.OnMainThread(() => task.OnGoButtonClicked());
                run.Wait(2f);
                Assert.True(task.IsCompleted);
                Assert.Equal(5f, UserPreferences.HardCurrency);
            });
        }

        [Theory]
        [InlineData(false, false, false)]   // the default: interstitials off
        [InlineData(true, false, true)]     // turned on by the remote config: shown each time the main screen opens
        [InlineData(true, true, false)]     // but never over a popup
        public void TheMainScreenShowsAnInterstitialOnlyWhenTurnedOnAndNoPopupIsUp(bool turnedOn, bool popupUp, bool shown)
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu(saved: () => UserPreferences.ShowInterstitials = turnedOn);
                // Opening the main screen at the start already asked for one.
                GoogleMobileAds.Api.InterstitialAd ad = Interstitial();
                Assert.Equal(turnedOn, ad != null);
                int opened = 0;
                if (ad != null) ad.OnAdOpening += (s, e) => opened++;

                run.Click("PlayButton");
                run.Wait(1f);
                if (popupUp)
                {
                    Frames.OnMainThread(() => PopupLoader.Instance.GetPopup<MenuTutorialPopup>(p => p.Show("NOTE", "text")));
                    run.Wait(1f);
                }
                run.Click("BackButton");
                run.Wait(2f);
                Assert.Equal(shown ? 1 : 0, opened);
                // Closed again: the ad is reloaded and no ad counts as displayed.
                if (turnedOn) Assert.True(Adverts.instance.IsInterstitialAvailable(MainScreenUnit));
            });
        }

        private const string MainScreenUnit = "YOUR_INTERSTITIAL_AD_UNIT_ID";

        private const string MissionEndUnit = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

        /// <summary>The ad owner's cache of interstitials, one per ad unit.</summary>
        private static object Cache()
        {
            return typeof(Adverts).GetField("_cachedInterstitials", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Adverts.instance);
        }

        /// <summary>The interstitial the ad owner keeps for that unit (null until it asked for one).</summary>
        private static GoogleMobileAds.Api.InterstitialAd Interstitial(string unit = MainScreenUnit)
        {
            object cache = Cache();
            return (GoogleMobileAds.Api.InterstitialAd)cache.GetType().GetMethod("Get").Invoke(cache, new object[] { unit });
        }

        /// <summary>True once an interstitial of that unit was shown (its events are attached at the first show).</summary>
        private static bool Shown(string unit)
        {
            object cache = Cache();
            return (bool)cache.GetType().GetMethod("AreEventsAttachedFor").Invoke(cache, new object[] { unit });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AfterAWonMissionTheInterstitialWaitsForTheSummaryAndShowsBackInTheMenu(bool turnedOn)
        {
            Isolated.Run(() =>
            {
                GameRun first = GameRun.Start();
                first.Wait(30f);
                MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
                UserPreferences.ShowInterstitials = turnedOn;
                UserPreferences.XpCount = 12;   // no rank-up on the way
                first.Quit();
                GameRun run = GameRun.Start(first.DataDir);
                run.Wait(30f);
                MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);

                MissionEndTests.KillEnemies(run, 3, true);
                run.Wait(12f);
                // The summary is up and the engagement (no campaign) answered: the mission-end ad is
                // loaded when turned on, but not shown over the summary.
                Assert.Equal(turnedOn, Interstitial(MissionEndUnit) != null);
                Assert.False(Shown(MissionEndUnit));

                // Back in the menu, the main screen shows one.
                run.Click("NextButton");
                run.Wait(5f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Equal(turnedOn, Interstitial() != null && Shown(MainScreenUnit));
            });
        }
    }
}
