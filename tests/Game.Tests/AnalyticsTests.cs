using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 25, analytics and remote config: the game's events through GameAnalytics' listeners to the
    /// SDK stand-ins; engagements with no campaign (the defaults stay); engagement answers of a
    /// test's own, through the game's parsing, into popups and GAME_CONFIG values.
    /// </summary>
    public class AnalyticsTests
    {
        /// <summary>
        /// An engagement answered with the given response body, parsed by GameAnalytics as the SDK's
        /// answer would be (the DeltaDNA stand-in itself answers every engagement with no campaign).
        /// </summary>
        internal static DeltaEngageParams Answer(string decisionPoint, string responseJson)
        {
            DeltaDNA.Engagement engagement = new DeltaDNA.Engagement(decisionPoint);
            typeof(DeltaDNA.Engagement).GetMethod("SetResponse", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(engagement, new object[] { responseJson, 200, null });
            return (DeltaEngageParams)typeof(GameAnalytics).GetMethod("GetEngageParams", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { engagement, true });
        }

        /// <summary>The engagement processed by GameAnalytics on the main thread; true when its onFinish was called.</summary>
        internal static bool Process(GameRun run, DeltaEngageParams answer)
        {
            bool finished = false;
            Frames.OnMainThread(() => MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(answer, () => finished = true));
            run.Wait(2f);
            return finished;
        }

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
                run.Wait(2f);
                lock (GoogleAnalyticsV4.Recorded) Assert.Contains(GoogleAnalyticsV4.Recorded, c => c.StartsWith(tracked));
                lock (Appsee.Recorded) Assert.Contains(Appsee.Recorded, c => c.StartsWith(appsee));
            });
        }

        [Fact]
        public void WithNoCampaignTheDefaultsStayAndAGameConfigAnswerIsWrittenAndKept()
        {
            string dataDir = Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                // The boot's engagements (config, test config, weapon promo) came back with no campaign.
                Assert.Equal(UserPreferences.defaultFacebookShareEagleReward, UserPreferences.FacebookShareEaglesAmount);
                Assert.Equal(UserPreferences.defaultVideoForEnergyCooldown, UserPreferences.VideoForEnergyCooldown);
                Assert.Equal(40, DailyChallengeController.refillPrice);
                Assert.False(UserPreferences.ShowInterstitials);
                Assert.Equal(CurrentBundleVersion.productName, GoogleAnalyticsV4.instance.productName);
                Assert.Equal(CurrentBundleVersion.version, GoogleAnalyticsV4.instance.bundleVersion);
                ChallengeMission first = Scenes.Data.worlds.missionSets[0].missions[0];
                int reward = first.MainReward;
                Assert.True(Process(run, Answer("configDP", "{\"parameters\":{}}")));
                Assert.Equal(UserPreferences.defaultFacebookShareEagleReward, UserPreferences.FacebookShareEaglesAmount);

                string world = Scenes.Data.worlds.missionSets[0].missionSetName.ToLower();
                DeltaEngageParams config = Answer("configDP", "{\"parameters\":{\"engageAction\":\"GAME_CONFIG\",\"fbShareEagles\":8,"
                    + "\"videoForEnergyCooldown\":30,\"energyRefillPrice\":12,\"showInterstitials\":true,\"stashGoldPct\":25,"
                    + "\"numEaglesForUpgradeDeliveryMinute\":150,\"" + world + "Regular1Reward\":777}}");
                Assert.True(Process(run, config));
                Assert.Equal(8, UserPreferences.FacebookShareEaglesAmount);
                Assert.Equal(12, DailyChallengeController.refillPrice);
                Assert.Equal(0.25f, UserPreferences.CoinsPercentage, 3);
                Assert.Equal(1.5f, DailyChallengeController.NumEaglesForUpgradeDeliveryMinute, 3);
                Assert.Equal(777, first.MainReward);
                Assert.NotEqual(777, reward);
                run.Quit();
                return run.DataDir;
            });

            // Kept for the next start (whose own engagements again bring no campaign); the cooldown and
            // the interstitials switch, read once per run, take effect from there.
            Isolated.Run(() =>
            {
                SettingsTests.StartInMenu(dataDir, open: false);
                Assert.Equal(30, UserPreferences.VideoForEnergyCooldown);
                Assert.Equal(8, UserPreferences.FacebookShareEaglesAmount);
                Assert.Equal(12, DailyChallengeController.refillPrice);
                Assert.True(UserPreferences.ShowInterstitials);
                Assert.Equal(" +     8", FacebookTests.Label("FacebookShareEagles"));
            });
        }

        [Fact]
        public void ACachedGameConfigAnswerChangesNothing()
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                Assert.True(Process(run, Answer("configDP", "{\"isCachedResponse\":true,\"parameters\":{\"engageAction\":\"GAME_CONFIG\",\"fbShareEagles\":8}}")));
                Assert.Equal(UserPreferences.defaultFacebookShareEagleReward, UserPreferences.FacebookShareEaglesAmount);
            });
        }

        [Theory]
        [InlineData("{\"heading\":\"News\",\"message\":\"Hello\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\",\"confirmBtnLabel\":\"go\"}}", "MenuTutorialPopup", "NEWS|Hello")]
        [InlineData("{\"heading\":\"News\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}", "", "")]   // no message: nothing shown
        [InlineData("{\"parameters\":{\"engageAction\":\"CURRENCY_BONUS\",\"virtualCurrencyName\":\"EAGLES\",\"virtualCurrencyAmount\":3}}", "CurrencyBonusPopup", "")]
        [InlineData("{\"parameters\":{\"engageAction\":\"CURRENCY_BONUS\",\"virtualCurrencyName\":\"EAGLES\",\"virtualCurrencyAmount\":0}}", "", "")]
        [InlineData("{\"parameters\":{\"engageAction\":\"INFO_POPUP\",\"engageShowPopup\":\"upgrade\"}}", "MenuTutorialPopup", "UPGRADE YOUR WEAPON")]
        [InlineData("{\"image\":{},\"heading\":\"News\",\"message\":\"Hello\",\"parameters\":{\"engageAction\":\"MESSAGE_POPUP\"}}", "", "")]   // the image cannot be fetched here: hidden again
        [InlineData("{\"parameters\":{}}", "", "")]   // no campaign
        public void AnEngagementAnswerBecomesItsPopup(string response, string popup, string texts)
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                Assert.True(Process(run, Answer("mainScreenDP", response)));
                List<string> shown = Object.FindObjectsOfType<AbstractPopup>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.GetType().Name).ToList();
                if (popup.Length == 0) Assert.DoesNotContain(shown, n => n == "MenuTutorialPopup" || n == "CurrencyBonusPopup" || n == "ImageMessagePopup");
                else Assert.Contains(popup, shown);
                if (texts.Length > 0) Assert.Equal(texts.Split('|'), AdsTests.MenuPopup().Take(texts.Split('|').Length));
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]   // a weapon the game does not sell: no offer, reported as failed
        public void ASpecialOfferAnswerOffersTheNamedWeapon(bool known)
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                string gear = known ? EquipmentManager.Instance.GetWeaponsNotBoughtYet().First().gearName : "no such gun";
                string response = "{\"heading\":\"Deal\",\"parameters\":{\"engageAction\":\"SPECIAL_OFFER\",\"gearName\":\"" + gear + "\",\"promoPercentage\":50,\"duration\":3600}}";
                Assert.True(Process(run, Answer("weaponPromoDP", response)));
                SpecialOfferPopup offer = Object.FindObjectsOfType<SpecialOfferPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
                Assert.Equal(known, offer != null);
                lock (GoogleAnalyticsV4.Recorded) Assert.Equal(!known, GoogleAnalyticsV4.Recorded.Any(c => c.StartsWith("LogEvent(specialPromoResult, FAILED")));
            });
        }

        [Fact]
        public void AnImageOfferQueuedBehindAPopupIsReplayedAsTheSameGearOffer()
        {
            Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                Frames.OnMainThread(() => PopupLoader.Instance.GetPopup<MenuTutorialPopup>(p => p.Show("NOTE", "text")));
                run.Wait(1f);
                WeaponItem weapon = (WeaponItem)EquipmentManager.Instance.GetWeaponsNotBoughtYet().First();
                string response = "{\"image\":{},\"parameters\":{\"engageAction\":\"SPECIAL_OFFER\",\"gearName\":\"" + weapon.gearName + "\",\"promoPercentage\":50,\"duration\":3600}}";
                Assert.True(Process(run, Answer("weaponPromoDP", response)));
                // Waiting behind the note: no promotion yet.
                Assert.Empty(PeriodicalPromotions.GetCurrPromos());

                AdsTests.ClickMenuPopup(run, ok: true);
                // Replayed as the gear offer: its timed promotion at half price is set (the image itself
                // cannot be fetched here, so the popup closes again).
                TimePromotionData promo = PeriodicalPromotions.GetCurrPromos().Single();
                Assert.Equal(weapon.gearName, promo.promoTradableGoods.Goods.Gears[0].gearName);
                Assert.Equal((int)(weapon.Price * 0.5f), System.Convert.ToInt32(promo.promoTradableGoods.Price.Value));
                Assert.Equal(3600, promo.durationSecs);
            });
        }

        [Fact]
        public void TheEngageUrlSwitchFlipsAndIsRemembered()
        {
            string dataDir = Isolated.Run(() =>
            {
                GameRun run = AdsTests.StartInMenu();
                Assert.Equal("ENGAGE LIVE", FacebookTests.Label("EngageURLLabel"));
                run.Click("EngageURLSwitch");
                Assert.Equal("ENGAGE DEBUG", FacebookTests.Label("EngageURLLabel"));
                Assert.True(GameAnalytics.IsEngageURLDebug());
                run.Quit();
                return run.DataDir;
            });
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(dataDir, open: false);
                Assert.Equal("ENGAGE DEBUG", FacebookTests.Label("EngageURLLabel"));
                run.Click("EngageURLSwitch");
                Assert.Equal("ENGAGE LIVE", FacebookTests.Label("EngageURLLabel"));
            });
        }
    }
}
