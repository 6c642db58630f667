/*
 * Every test runs inside Isolated.Run and starts the game into the menu through the SettingsTests
 * or AdsTests helpers. Campaigns are written as one JSON file per decision point into a fresh
 * directory, and its path is put in DDNA_CAMPAIGNS_DIR only while a given body runs. The checks
 * then read UI labels, active popups, preferences and other game state, and the calls recorded by
 * GoogleAnalyticsV4 and Appsee, locking each recorded list while it is searched. Tests of what is
 * kept return the data directory from a first Isolated.Run and start a second run from it, with no
 * campaigns in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Analytics and remote config: the game's events through GameAnalytics' listeners to the
    /// SDK stand-ins; engagements answered from the engage server's campaign files (DDNA_CAMPAIGNS_DIR)
    /// at the game's decision points, into popups and GAME_CONFIG values; with no campaign, the defaults.
    /// </summary>
    public class AnalyticsTests
    {
        /// <summary>The body run while the engage server holds the campaigns given (decision point, response, ...), one file each.</summary>
        internal static void WithCampaigns(System.Action body, params string[] campaigns)
        {
            // Campaigns are read in pairs: an even index names the file and an odd one is its
            // body, so ("configDP", json) becomes configDP.json. An empty array writes nothing,
            // which the server then answers as no campaign. An odd count throws at campaigns[i +
            // 1] before the body runs.
            string dir = GameRun.NewDataDir();
            for (int i = 0; i < campaigns.Length; i += 2) File.WriteAllText(Path.Combine(dir, campaigns[i] + ".json"), campaigns[i + 1]);
            // The finally clears the variable even when the body throws, so later starts in the
            // same process find no campaigns.
            System.Environment.SetEnvironmentVariable("DDNA_CAMPAIGNS_DIR", dir);
            try { body(); }
            finally { System.Environment.SetEnvironmentVariable("DDNA_CAMPAIGNS_DIR", null); }
        }

        /// <summary>A first start into the menu with those campaigns: the boot's decision points, then the main screen's.</summary>
        internal static GameRun StartInMenu(params string[] campaigns)
        {
            GameRun run = null;
            // The campaigns exist only during this start, so a decision point asked again later
            // sees none unless its trigger is wrapped in WithCampaigns again, as the BackButton
            // click below is.
            WithCampaigns(() => run = SettingsTests.StartInMenu(null, open: false), campaigns);
            return run;
        }

        /// <summary>
        /// Each row gives the button clicked, an optional second click (empty for none), and
        /// prefixes expected in GoogleAnalyticsV4's and Appsee's recorded calls.
        /// </summary>
        [Theory]
        [InlineData("PlayButton", "", "LogScreen(missionsSetSelection)", "StartScreen(missionsSetSelection)")]
        [InlineData("SettingsButton", "SoundButton", "LogEvent(options, soundFX, ", "AddEvent(options")]
        [InlineData("FreeEaglesButton", "", "LogEvent(bonus, eaglesForVideoBonus, ", "StartScreen(RewardedPopup)")]
        public void TheGamesEventsReachTheAnalyticsSdks(string click, string thenClick, string tracked, string appsee)
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                run.Click(click);
                if (thenClick.Length > 0) run.Click(thenClick);
                // Two seconds give the screens and the listeners time to record before the lists
                // are searched.
                run.Wait(2f);
                lock (GoogleAnalyticsV4.Recorded) Assert.Contains(GoogleAnalyticsV4.Recorded, c => c.StartsWith(tracked));
                lock (Appsee.Recorded) Assert.Contains(Appsee.Recorded, c => c.StartsWith(appsee));
            });
        }

        [Fact]
        public void AGameConfigCampaignAppliesAtStartAndIsKept()
        {
            string dataDir = Isolated.Run(() =>
            {
                // The asserts below trace these parameters: fbShareEagles 8 shows as " +     8",
                // stashGoldPct 25 becomes 0.25, numEaglesForUpgradeDeliveryMinute 150 becomes 1.5,
                // and harborRegular1Reward 777 becomes the first mission's MainReward.
                GameRun run = StartInMenu("configDP", "{\"parameters\":{\"engageAction\":\"GAME_CONFIG\",\"fbShareEagles\":8,"
                    + "\"videoForEnergyCooldown\":30,\"energyRefillPrice\":12,\"showInterstitials\":true,\"stashGoldPct\":25,"
                    + "\"numEaglesForUpgradeDeliveryMinute\":150,\"harborRegular1Reward\":777}}");
                Assert.Equal(" +     8", FacebookTests.Label("FacebookShareEagles"));
                Assert.Equal(12, DailyChallengeController.refillPrice);
                // The third argument compares to three decimal places, so float rounding of 25/100
                // still passes.
                Assert.Equal(0.25f, UserPreferences.CoinsPercentage, 3);
                Assert.Equal(1.5f, DailyChallengeController.NumEaglesForUpgradeDeliveryMinute, 3);
                Assert.Equal(777, Scenes.Data.worlds.missionSets[0].missions[0].MainReward);
                run.Quit();
                return run.DataDir;
            });

            // Kept for the next start, whose engagements bring no campaign.
            Isolated.Run(() =>
            {
                // This start uses the first run's data directory and has no campaign.
                // videoForEnergyCooldown is first checked here, so it passes only if the value was
                // saved, not just applied.
                SettingsTests.StartInMenu(dataDir, open: false);
                Assert.Equal(30, UserPreferences.VideoForEnergyCooldown);
                Assert.Equal(12, DailyChallengeController.refillPrice);
                Assert.True(UserPreferences.ShowInterstitials);
                Assert.Equal(" +     8", FacebookTests.Label("FacebookShareEagles"));
            });
        }

        [Fact]
        public void WithNoCampaignOrACachedOneTheDefaultsStay()
        {
            Isolated.Run(() =>
            {
                // The answer is marked isCachedResponse, and the asserts expect it to change
                // nothing: share eagles, cooldown, a refill price of 40 and interstitials off keep
                // their defaults.
                StartInMenu("configDP", "{\"isCachedResponse\":true,\"parameters\":{\"engageAction\":\"GAME_CONFIG\",\"fbShareEagles\":8}}");
                Assert.Equal(UserPreferences.defaultFacebookShareEagleReward, UserPreferences.FacebookShareEaglesAmount);
                Assert.Equal(UserPreferences.defaultVideoForEnergyCooldown, UserPreferences.VideoForEnergyCooldown);
                Assert.Equal(40, DailyChallengeController.refillPrice);
                Assert.False(UserPreferences.ShowInterstitials);
                // The analytics identity is expected to come from CurrentBundleVersion whatever
                // the campaign says.
                Assert.Equal(CurrentBundleVersion.productName, GoogleAnalyticsV4.instance.productName);
                Assert.Equal(CurrentBundleVersion.version, GoogleAnalyticsV4.instance.bundleVersion);
            });
        }

        /// <summary>
        /// Each row gives the response (empty for no file), the popup type expected active (empty
        /// when none of the three may show) and the expected texts joined by '|'. Row one expects
        /// the heading "News" shown as "NEWS".
        /// </summary>
        [Theory]
        [InlineData("{\"heading\":\"News\",\"message\":\"Hello\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\",\"confirmBtnLabel\":\"go\"}}", "MenuTutorialPopup", "NEWS|Hello")]
        [InlineData("{\"heading\":\"News\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}", "", "")]   // no message: nothing shown
        [InlineData("{\"parameters\":{\"engageAction\":\"CURRENCY_BONUS\",\"virtualCurrencyName\":\"EAGLES\",\"virtualCurrencyAmount\":3}}", "CurrencyBonusPopup", "")]
        [InlineData("{\"parameters\":{\"engageAction\":\"CURRENCY_BONUS\",\"virtualCurrencyName\":\"EAGLES\",\"virtualCurrencyAmount\":0}}", "", "")]
        [InlineData("{\"parameters\":{\"engageAction\":\"INFO_POPUP\",\"engageShowPopup\":\"upgrade\"}}", "MenuTutorialPopup", "UPGRADE YOUR WEAPON")]
        [InlineData("{\"image\":{\"url\":\"FILE\"},\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}", "ImageMessagePopup", "")]   // an image on this machine
        [InlineData("{\"image\":{},\"heading\":\"News\",\"message\":\"Hello\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}", "", "")]   // no image to fetch: hidden again
        [InlineData("", "", "")]   // no campaign
        public void AMainScreenCampaignBecomesItsPopup(string response, string popup, string texts)
        {
            Isolated.Run(() =>
            {
                // The test assembly's own file URI replaces FILE, so the image URL points at a
                // file that exists on this machine.
                string file = new System.Uri(typeof(AnalyticsTests).Assembly.Location).AbsoluteUri;
                StartInMenu(response.Length == 0 ? new string[0] : new[] { "mainScreenDP", response.Replace("FILE", file) });
                // The checks use the type names of every popup active in the hierarchy.
                List<string> shown = Object.FindObjectsOfType<AbstractPopup>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.GetType().Name).ToList();
                // With no popup expected, only these three types must be absent; other popups may
                // still be up.
                if (popup.Length == 0) Assert.DoesNotContain(shown, n => n == "MenuTutorialPopup" || n == "CurrencyBonusPopup" || n == "ImageMessagePopup");
                else Assert.Contains(popup, shown);
                // Only as many leading entries of MenuPopup's title and text are compared as texts
                // holds: two for "NEWS|Hello", the title alone for "UPGRADE YOUR WEAPON".
                if (texts.Length > 0) Assert.Equal(texts.Split('|'), AdsTests.MenuPopup().Take(texts.Split('|').Length));
            });
        }

        [Theory]
        [InlineData("M60")]
        [InlineData("no such gun")]   // a weapon the game does not sell: no offer, reported as failed
        public void ASpecialOfferCampaignOffersTheNamedWeapon(string gear)
        {
            Isolated.Run(() =>
            {
                // The gear name is pasted into the JSON as it stands, so it must hold no quote.
                StartInMenu("mainScreenDP", "{\"heading\":\"Deal\",\"parameters\":{\"engageAction\":\"SPECIAL_OFFER\",\"gearName\":\"" + gear + "\",\"promoPercentage\":50,\"duration\":3600}}");
                SpecialOfferPopup offer = Object.FindObjectsOfType<SpecialOfferPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
                Assert.Equal(gear == "M60", offer != null);
                // Equal on two booleans: the FAILED result must be recorded exactly when the gear
                // is not M60.
                lock (GoogleAnalyticsV4.Recorded) Assert.Equal(gear != "M60", GoogleAnalyticsV4.Recorded.Any(c => c.StartsWith("LogEvent(specialPromoResult, FAILED")));
            });
        }

        /// <summary>A campaign of an image message (a file on this machine) whose first button dismisses it and whose second is an action, with those parameters.</summary>
        private static string ImageCampaign(string parameters)
        {
            string file = new System.Uri(typeof(AnalyticsTests).Assembly.Location).AbsoluteUri;
            // The buttons appear in the UI as ImageMessageButton1 (dismiss) and
            // ImageMessageButton2 (action BUY). The background action is none, so a tap outside
            // them does nothing.
            return "{\"image\":{\"url\":\"" + file + "\",\"layout\":{\"landscape\":{\"background\":{\"action\":{\"type\":\"none\"}},\"buttons\":["
                + "{\"action\":{\"type\":\"dismiss\"}},{\"action\":{\"type\":\"action\",\"value\":\"BUY\"}}]}}},\"parameters\":" + parameters + "}";
        }

        /// <summary>The image message's dismiss closes it, recorded as a cancelled offer, and the free-eagles video asked for behind it then plays and pays.</summary>
        [Fact]
        public void AnImageMessagesDismissClosesItAndThePopupQueuedBehindItShows()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu("mainScreenDP", ImageCampaign("{\"engageAction\":\"MESSAGE_POPUP\"}"));
                AdsTests.WatchEaglesVideo(run);
                // The video asked for while the image message is up has not paid yet: the
                // requested reward waits behind that popup.
                Assert.Equal(0f, UserPreferences.HardCurrency);

                run.Click("ImageMessageButton1");
                run.Wait(2f);
                Assert.False(SettingsTests.Active("ImageMessagePopup(Clone)"));
                lock (GoogleAnalyticsV4.Recorded) Assert.Contains(GoogleAnalyticsV4.Recorded, c => c.StartsWith("LogEvent(specialPromoResult, CANCELED"));
                // After the dismiss, the queued video has played and paid its one eagle.
                Assert.Equal(1f, UserPreferences.HardCurrency);
            });
        }

        /// <summary>
        /// An offer's image message action: the gear at half its 6000 coins is confirmed and bought with
        /// enough coins, or the coins asked for without; the store offer ends in the billing's refusal.
        /// </summary>
        [Theory]
        [InlineData("SPECIAL_OFFER\",\"promoPercentage\":50,\"gearName\":\"M60", 8000f, "price", "3000", 5000f)]
        [InlineData("SPECIAL_OFFER\",\"promoPercentage\":50,\"gearName\":\"M60", 0f, "titleNotEnoughCoins", "You need 3000 more coins.", 0f)]
        [InlineData("SPECIAL_OFFER_IAP\",\"productID\":\"" + StoreScene.AkPackId, 0f, "message", Galnovia.IAPs.IAPsManager.Error.PAYMENT_DECLINED, 0f)]
        public void AnImageOffersActionBuysOrAsksForThePrice(string offer, float coins, string label, string text, float coinsAfter)
        {
            // Each offer string closes the engageAction value and appends its own fields. For the
            // first row the parameters become
            // {"engageAction":"SPECIAL_OFFER","promoPercentage":50,"gearName":"M60","duration":3600}.
            // There, 8000 coins minus the 3000 price leaves 5000.
            Isolated.Run(() =>
            {
                GameRun run = null;
                // The coins are saved into the profile before the start, so the offer sees them
                // from the first frame.
                WithCampaigns(() => run = SettingsTests.StartInMenu(null, SettingsTests.Saved(() => UserPreferences.SoftCurrency = coins), open: false),
                    "mainScreenDP", ImageCampaign("{\"engageAction\":\"" + offer + "\",\"duration\":3600}"));
                run.Click("ImageMessageButton2");
                run.Wait(1f);
                Assert.Equal(text, RewardsRun.Label(label));

                // The button is clicked only when it is shown, so rows whose outcome has no
                // confirmation still go on to the checks.
                if (SettingsTests.Active("confirmButton")) run.Click("confirmButton");
                run.Wait(1f);
                Assert.Equal(coinsAfter, UserPreferences.SoftCurrency);
                // The weapon counts as bought exactly when coins remain above zero, which only the
                // first row's purchase does.
                Assert.Equal(coinsAfter > 0f, PersistentDataAccessors.ItemIsBought(ArsenalTests.Weapon("m60")));
                Assert.False(SettingsTests.Active("ImageMessagePopup(Clone)"));
            });
        }

        [Fact]
        public void AnImageOfferQueuedBehindAPopupIsReplayedAsTheSameGearOffer()
        {
            Isolated.Run(() =>
            {
                // The first answer is a plain note, so the main screen opens with a
                // MenuTutorialPopup on top.
                GameRun run = StartInMenu("mainScreenDP", "{\"heading\":\"Note\",\"message\":\"text\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}");
                // The main screen, shown again behind the note, asks its decision point again.
                run.Click("PlayButton");
                // The second campaign is in place only while BackButton is clicked. Its image has
                // no URL, so only the offer parameters take effect once replayed.
                WithCampaigns(() => run.Click("BackButton"), "mainScreenDP",
                    "{\"image\":{},\"parameters\":{\"engageAction\":\"SPECIAL_OFFER\",\"gearName\":\"M60\",\"promoPercentage\":50,\"duration\":3600}}");
                run.Wait(1f);
                // Waiting behind the note: no promotion yet.
                Assert.Empty(PeriodicalPromotions.GetCurrPromos());

                // Closing the note lets the offer queued behind it run.
                AdsTests.ClickMenuPopup(run, ok: true);
                // Replayed as the gear offer: its timed promotion at half price is set (the image itself
                // cannot be fetched, so the popup closes again).
                TimePromotionData promo = PeriodicalPromotions.GetCurrPromos().Single();
                Assert.Equal("M60", promo.promoTradableGoods.Goods.Gears[0].gearName);
                // The expected price is half the M60's price truncated to int, as the cast does:
                // 6000 gives 3000. It is compared with the promotion's price value converted to
                // int.
                Assert.Equal((int)(EquipmentManager.Instance.GetWeaponsNotBoughtYet().First(w => w.gearName == "M60").Price * 0.5f), System.Convert.ToInt32(promo.promoTradableGoods.Price.Value));
                Assert.Equal(3600, promo.durationSecs);
            });
        }

        [Fact]
        public void TheEngageUrlSwitchFlipsAndIsRemembered()
        {
            string dataDir = Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                // A new profile starts on the live engage URL.
                Assert.Equal("ENGAGE LIVE", FacebookTests.Label("EngageURLLabel"));
                run.Click("EngageURLSwitch");
                Assert.Equal("ENGAGE DEBUG", FacebookTests.Label("EngageURLLabel"));
                // The label and GameAnalytics' own flag must agree after one click.
                Assert.True(GameAnalytics.IsEngageURLDebug());
                run.Quit();
                return run.DataDir;
            });
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(dataDir, open: false);
                // The debug choice survives the restart from the same data directory, and one more
                // click returns it to live.
                Assert.Equal("ENGAGE DEBUG", FacebookTests.Label("EngageURLLabel"));
                run.Click("EngageURLSwitch");
                Assert.Equal("ENGAGE LIVE", FacebookTests.Label("EngageURLLabel"));
            });
        }
    }
}
