/*
 * Checks crates and bonuses through the menu: the free basic crate and its four-hour timer, the
 * paid special and weapon crates, the star box and its wait, and the engagement's currency bonus.
 * Paid listens to the "GameAnalytics.CrateBought" and "GameAnalytics.Bonus" events and sums what
 * each payment reported. Because rewards vary within a set of allowed amounts, every test compares
 * the change in soft and hard currency with those sums, not with fixed numbers. When a test needs
 * a stored state, it writes it to the profile, quits, and starts again from the same data
 * directory so the game reads the state at start-up.
 */
using System.Collections.Generic;
using Galnovia;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Crates and bonuses: DailyRewardController's free crate timer, BuyCrateButton,
    /// RewardsController and its box rewards, StarBonusManager with StarBonusTimeManager, CurrencyBonusPopup.
    /// </summary>
    public class CratesTests
    {
        /// <summary>
        /// 4 × 3600 = 14400 s. The theory cases sit 5 s past this mark and 400 s short of it.
        /// </summary>
        private const int FreeCrateWait = 14400;   // DailyRewardController's four hours

        /// <summary>What the game reported for the crates and bonuses it paid: reason, price, eagles, coins.</summary>
        private sealed class Paid
        {
            /// <summary>
            /// One entry per payment, in the order reported, so the count tells how many crates or
            /// bonuses paid out.
            /// </summary>
            public readonly List<string> Reasons = new List<string>();
            /// <summary>
            /// Running totals since this instance was made; Price only grows from crate purchases,
            /// because bonuses carry no price.
            /// </summary>
            public int Price, Eagles, Coins;

            /// <summary>
            /// Handlers are registered in the constructor, so each step makes a new Paid to start
            /// from zero; the earlier instance is simply no longer read.
            /// </summary>
            public Paid()
            {
                // The crate event carries reason, price, eagles, coins and a weapon; the weapon is
                // ignored here.
                Evt<string, int, int, int, WeaponItem>.Register("GameAnalytics.CrateBought", (reason, price, eagles, coins, weapon) =>
                {
                    Reasons.Add(reason);
                    Price += price;
                    Eagles += eagles;
                    Coins += coins;
                });
                // The bonus event carries coins before eagles, the opposite order to the crate
                // event, and no price.
                Evt<string, int, int>.Register("GameAnalytics.Bonus", (reason, coins, eagles) =>
                {
                    Reasons.Add(reason);
                    Eagles += eagles;
                    Coins += coins;
                });
            }
        }

        /// <summary>
        /// Null while the rewards popup is not loaded, which is why some callers test for null
        /// before reading gameObject.
        /// </summary>
        private static RewardsController Box { get { return MissionPlay.Popup<RewardsController>(); } }

        /// <summary>The text of the star box's info popup, when it is shown.</summary>
        private static string InfoMessage()
        {
            BonusInfoMonit info = MissionPlay.Popup<BonusInfoMonit>();
            // Null when the popup is not loaded or is hidden, so a test expecting a message fails
            // with a null mismatch instead of reading a stale text.
            if (info == null || !info.gameObject.activeInHierarchy) return null;
            // The text comes from the child label named "message"; a popup without one also gives
            // null.
            foreach (UILabel l in info.GetComponentsInChildren<UILabel>())
                if (l.name == "message") return l.text;
            return null;
        }

        /// <summary>The box's rewards: open it, then collect each one.</summary>
        private static void CollectBox(int rewards)
        {
            RewardsRun.Type("click OpenBox");
            // One CollectReward click per reward after OpenBox; the paid crates and the star box
            // are collected with 3.
            for (int i = 0; i < rewards; i++) RewardsRun.Type("click CollectReward");
            RewardsRun.Type("wait 0.5");
        }

        [Fact]
        public void TheFreeCrateOpensOnceThenCostsItsPriceUntilItsTimerIsOverAndItsRewardsAreCredited()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                UserPreferences.HardCurrency = 30f;
                float coins = UserPreferences.SoftCurrency;
                RewardsRun.Type("wait 1");
                // "00:00" on the timer and a count of 1 on the marker mean the free crate is ready
                // at the first start.
                Assert.Equal("00:00", RewardsRun.Label("FreeCrateTimer"));
                Assert.Equal("1", RewardsRun.Label("Marker_DailyCrateFreeBonusCount"));
                RewardsRun.Type("click OpenCrates", "wait 0.5");
                Assert.True(RewardsRun.Active("BasicCrateFree"));
                Assert.False(RewardsRun.Active("BasicCratePrice"));
                Assert.False(RewardsRun.Active("BasicCrateTimer"));
                Assert.Equal("50", RewardsRun.Label("SpecialCratePrice"));

                // Free: nothing charged; the box's coins and eagles are credited as it opens.
                Paid paid = new Paid();
                // The free open: Paid must report only freeBasicCrateBonus, with coins and eagles
                // from the listed sets.
                RewardsRun.Type("click BasicCrateBuy", "wait 0.5");
                Assert.True(Box.gameObject.activeInHierarchy);
                Assert.Equal(new[] { "freeBasicCrateBonus" }, paid.Reasons);
                Assert.Contains(paid.Coins, new[] { 400, 500, 600, 800, 1000, 1200, 2000 });
                Assert.Contains(paid.Eagles, new[] { 1, 2, 3, 5, 10 });
                // Credited as the box opens, before any reward is revealed or collected.
                Assert.Equal(coins + paid.Coins, UserPreferences.SoftCurrency);
                Assert.Equal(30f + paid.Eagles, UserPreferences.HardCurrency);
                Assert.Equal(1, UserPreferences.LifeTimeBoxesOpened);
                // The box's controller reveals the rewards one by one: each collect passes NextReward.
                RewardsRun.Type("click OpenBox", "wait 2.5");
                Assert.StartsWith("[E7B008]+" + paid.Coins + "[-]", RewardsRun.Label("RewardName"));
                RewardsRun.Type("click CollectReward", "wait 0.5");
                Assert.StartsWith("[E7B008]+" + paid.Eagles + "[-]", RewardsRun.Label("RewardName"));
                RewardsRun.Type("click CollectReward", "wait 0.5");
                // The free crate holds two rewards, so the second collect closes the box.
                Assert.False(Box.gameObject.activeInHierarchy);

                // The timer runs now: the basic crate costs its price.
                Assert.Equal("10", RewardsRun.Label("BasicCratePrice"));
                Assert.False(RewardsRun.Active("BasicCrateFree"));
                Assert.StartsWith("Free in 0", RewardsRun.Label("BasicCrateTimer"));
                // More than 14340 s left, so at most a minute of the four hours has gone.
                Assert.True(DailyRewardController.SecondsTillNextDailyReward > FreeCrateWait - 60);
                float eagles = UserPreferences.HardCurrency;
                coins = UserPreferences.SoftCurrency;
                paid = new Paid();
                // A paid crate needs the confirm dialog, which appears within the 1.5 s wait.
                RewardsRun.Type("click BasicCrateBuy", "wait 1.5", "click confirmButton", "wait 1");
                Assert.Equal(new[] { "basicCrateBonus" }, paid.Reasons);
                Assert.Equal(10, paid.Price);
                // Price and reward in one step: the balance before, minus 10, plus the eagles the
                // box gave.
                Assert.Equal(eagles - 10f + paid.Eagles, UserPreferences.HardCurrency);
                Assert.Equal(coins + paid.Coins, UserPreferences.SoftCurrency);
                Assert.Equal(2, UserPreferences.LifeTimeBoxesOpened);
                CollectBox(3);
                run.Quit();
            });
        }

        /// <summary>The free crate is free again only once its four hours have passed since it was last opened (a restart later).</summary>
        [Theory]
        [InlineData(FreeCrateWait + 5, true)]
        [InlineData(FreeCrateWait - 400, false)]
        public void TheFreeCrateIsFreeOnlyAfterItsFourHours(int openedSecondsAgo, bool free)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                // Backdates the last open. With 14405 s ago the wait is 5 s over, so the crate is
                // free. With 14000 s ago, 400 s remain, shown as 00:06:40, hence "06:" and "Free
                // in 00:06:".
                PersistentData.SetLong("dailyRewardTimeLocal", DailyChallengeController.localTime - openedSecondsAgo, true);
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                // Five eagles, below the basic crate's price of 10, so a paid case must end in the
                // purchase popup.
                UserPreferences.HardCurrency = 5f;
                RewardsRun.Type("wait 1");
                // Compares the first 5 characters for "00:00" and the first 3 for "06:", because
                // the seconds keep ticking.
                Assert.Equal(free ? "00:00" : "06:", RewardsRun.Label("FreeCrateTimer").Substring(0, free ? 5 : 3));
                RewardsRun.Type("click OpenCrates", "wait 0.5");
                Assert.Equal(free, DailyRewardController.CheckDaily());
                Assert.Equal(!free, RewardsRun.Active("BasicCratePrice"));
                Assert.Equal(free, RewardsRun.Active("BasicCrateFree"));
                if (!free) Assert.Equal("10", RewardsRun.Label("BasicCratePrice"));
                if (!free) Assert.StartsWith("Free in 00:06:", RewardsRun.Label("BasicCrateTimer"));

                // Not enough eagles for a paid crate: the purchase popup, nothing charged, no box.
                Paid paid = new Paid();
                RewardsRun.Type("click BasicCrateBuy", "wait 0.5");
                // One payment if free; none if paid, since the balance is short.
                Assert.Equal(free ? 1 : 0, paid.Reasons.Count);
                Assert.Equal(free, Box != null && Box.gameObject.activeInHierarchy);
                Assert.Equal(free, MissionPlay.Popup<PurchasePopup>() == null);
                // Unchanged when short; when free, only the box's eagles are added.
                Assert.Equal(5f + paid.Eagles, UserPreferences.HardCurrency);
                run.Quit();
            });
        }

        /// <summary>The special and weapon crates cost their prices; eagles short of a price open the purchase popup instead.</summary>
        [Theory]
        [InlineData("SpecialCrate", 50, 60f, "specialCrateBonus")]
        [InlineData("SpecialCrate", 50, 49f, null)]
        [InlineData("WeaponCrate", 100, 100f, "weaponCrateBonus")]
        [InlineData("WeaponCrate", 100, 99f, null)]
        public void APaidCrateCostsItsPrice(string crate, int price, float eagles, string reason)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                // The short cases, 49 and 99, are one below the price, so the exact boundary is
                // tested.
                UserPreferences.HardCurrency = eagles;
                RewardsRun.Type("click OpenCrates", "wait 0.5");
                Assert.Equal(price.ToString(), RewardsRun.Label(crate + "Price"));
                Paid paid = new Paid();
                RewardsRun.Type("click " + crate + "Buy", "wait 1.5", "click confirmButton", "wait 1");
                if (reason == null)
                {
                    Assert.Empty(paid.Reasons);
                    Assert.NotNull(MissionPlay.Popup<PurchasePopup>());
                    // Nothing charged and no box opened when the price is not covered.
                    Assert.Equal(eagles, UserPreferences.HardCurrency);
                    Assert.Equal(0, UserPreferences.LifeTimeBoxesOpened);
                }
                else
                {
                    Assert.Equal(new[] { reason }, paid.Reasons);
                    Assert.Equal(price, paid.Price);
                    // For example, 60 − 50 plus the box's eagles for the special crate.
                    Assert.Equal(eagles - price + paid.Eagles, UserPreferences.HardCurrency);
                    Assert.Equal(1, UserPreferences.LifeTimeBoxesOpened);
                }
                run.Quit();
            });
        }

        /// <summary>Twenty stars in the box open it (its rewards credited, the box emptied, a day's wait); fewer, or during the wait, only tell when.</summary>
        [Theory]
        [InlineData(20, true)]
        [InlineData(19, false)]
        public void CollectedStarsOpenTheStarBox(int stars, bool opens)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                // Stored in the profile, then the restart reads it; 20 is the count that opens the
                // box.
                PersistentData.SetInt("starsInBox", stars);
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                RewardsRun.Type("wait 0.5");
                Assert.Equal(stars + " / 20", RewardsRun.Label("StarBonusStars"));
                // The open is detected at 20 stars but not at 19.
                Assert.Equal(opens, StarBonusManager.IsBoxOpenDetected());
                float coins = UserPreferences.SoftCurrency, eagles = UserPreferences.HardCurrency;
                Paid paid = new Paid();
                RewardsRun.Type("click StarBonusButton", "wait 0.5");
                if (opens)
                {
                    Assert.Equal(new[] { "starBonus" }, paid.Reasons);
                    Assert.Contains(paid.Coins, new[] { 3000, 3500, 4000, 5000, 7500, 10000 });
                    Assert.Contains(paid.Eagles, new[] { 1, 2, 3 });
                    Assert.Equal(coins + paid.Coins, UserPreferences.SoftCurrency);
                    Assert.Equal(eagles + paid.Eagles, UserPreferences.HardCurrency);
                    Assert.Equal(0, StarBonusManager.starsInBox);
                    // A day is 86400 s; above 86000 leaves 400 s of slack for the time the test
                    // takes.
                    Assert.True(StarBonusTimeManager.TimeUntilNextBonus > 86000);
                    CollectBox(3);

                    // The box is shut for a day: a click tells when, and stars wait outside it.
                    paid = new Paid();
                    // A star added during the wait is not put in the box; the count stays 0.
                    StarBonusManager.AddStarInBox(1);
                    Assert.Equal(0, StarBonusManager.starsInBox);
                    RewardsRun.Type("click StarBonusButton", "wait 0.5");
                    Assert.Empty(paid.Reasons);
                    // Allows 24:00:00 or 23:59:xx, because the clock may have ticked since the
                    // open.
                    Assert.Matches(@"^Bonus available in \[F67B01\](24:00:00|23:59:\d\d)\[-\]$", InfoMessage());
                }
                else
                {
                    Assert.Empty(paid.Reasons);
                    Assert.Equal(coins, UserPreferences.SoftCurrency);
                    // Below 20 the click pays nothing and leaves the stars where they are.
                    Assert.Equal(stars, StarBonusManager.starsInBox);
                    Assert.Equal("Collect stars in missions to open the bonus.", InfoMessage());
                }
                run.Quit();
            });
        }

        /// <summary>A star box wait kept in the profile (an hour here) is the one the box waits once opened.</summary>
        [Fact]
        public void TheStarBoxWaitsTheStoredTimeOnceOpened()
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                PersistentData.SetInt("starsInBox", 20);
                // An hour stored as the wait, read at the restart below instead of the day seen in
                // the previous test.
                UserPreferences.TimeToNextStarBonus = 3600;
                run.Quit();

                run = RewardsRun.StartInMenu(run.DataDir);
                RewardsRun.Type("wait 0.5", "click StarBonusButton", "wait 0.5");
                Assert.Equal(0, StarBonusManager.starsInBox);
                CollectBox(3);
                RewardsRun.Type("click StarBonusButton", "wait 0.5");
                // 01:00:00 or 00:59:xx, depending on whether a second has passed since the open.
                Assert.Matches(@"^Bonus available in \[F67B01\](01:00:00|00:59:\d\d)\[-\]$", InfoMessage());
                run.Quit();
            });
        }

        /// <summary>The currency bonus an engagement hands out is paid once, in its currency, on confirm.</summary>
        [Theory]
        [InlineData(250, true)]
        [InlineData(7, false)]
        public void ACurrencyBonusIsPaidOnceOnConfirm(int amount, bool soft)
        {
            Isolated.Run(() =>
            {
                GameRun run = RewardsRun.StartInMenu();
                float coins = UserPreferences.SoftCurrency, eagles = UserPreferences.HardCurrency;
                // The second argument picks the currency: true pays coins, false eagles, as the
                // asserts below check.
                PopupLoader.Instance.GetPopup<CurrencyBonusPopup>(p => p.Show(amount, soft, "", ""));
                RewardsRun.Type("wait 0.5");
                Assert.Equal(amount.ToString(), RewardsRun.Label("BonusAmount"));
                Assert.Equal("BONUS", RewardsRun.Label("headerText"));
                // Nothing is credited while the popup is only shown.
                Assert.Equal(coins, UserPreferences.SoftCurrency);
                // Two clicks in a row, but the asserts expect a single payment, so the second
                // click must add nothing.
                RewardsRun.Type("click CollectBonus", "click CollectBonus", "wait 0.5");
                Assert.Equal(coins + (soft ? amount : 0), UserPreferences.SoftCurrency);
                Assert.Equal(eagles + (soft ? 0 : amount), UserPreferences.HardCurrency);
                Assert.False(RewardsRun.Active("BonusAmount"));
                run.Quit();
            });
        }
    }
}
