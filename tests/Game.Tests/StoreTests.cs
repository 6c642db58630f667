using System.Collections.Generic;
using System.Linq;
using Galnovia;
using GameHost;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The store and in-app purchases: tabs, real-money purchases (answered unpaid), virtual goods, promotions, restore.</summary>
    public class StoreTests
    {
        /// <summary>
        /// Starts the game as host does on a profile past the tutorial, with the coins and eagles
        /// given (saved data of an earlier run), and opens the store with its button.
        /// </summary>
        internal static GameRun OpenStore(float coins = 0f, float eagles = 0f, System.Action saved = null)
        {
            GameRun run = SettingsTests.StartInMenu(null, SettingsTests.Saved(() =>
            {
                UserPreferences.SoftCurrency = coins;
                UserPreferences.HardCurrency = eagles;
                if (saved != null) saved();
            }), open: false);
            run.Click("StoreButton");
            run.Wait(1f);
            Assert.Equal("packs", MonoSingleton<UIMap>.instance.CurrentView);
            return run;
        }

        /// <summary>The store list's buttons, in the order shown.</summary>
        internal static List<PurchaseButtonBase> Buttons()
        {
            Transform grid = Program.FindActive("ProductsGrid").transform;
            List<PurchaseButtonBase> buttons = new List<PurchaseButtonBase>();
            foreach (Transform child in grid)
                if (child.gameObject.activeInHierarchy && child.GetComponent<PurchaseButtonBase>() != null)
                    buttons.Add(child.GetComponent<PurchaseButtonBase>());
            return buttons;
        }

        internal static string Text(Component button, string label)
        {
            Transform t = button.transform.Find(label);
            return t != null && t.gameObject.activeSelf ? t.GetComponent<UILabel>().text : null;
        }

        /// <summary>NGUI's click on that object (as the host's click), then a second for the popups to load.</summary>
        internal static void Click(GameRun run, Component target)
        {
            UICamera.Notify(target.gameObject, "OnClick", null);
            run.Wait(1f);
        }

        /// <summary>Title and message of the shown popup of that kind (null when none is shown).</summary>
        internal static string[] Shown<T>() where T : SimpleMonit
        {
            T popup = Object.FindObjectsOfType<T>().FirstOrDefault(p => p.GetType() == typeof(T) && p.gameObject.activeInHierarchy);
            if (popup == null) return null;
            return new[] { popup.transform.Find("title").GetComponent<UILabel>().text, popup.transform.Find("message").GetComponent<UILabel>().text };
        }

        [Fact]
        public void TabsListTheDefinedProductsAndARealMoneyPurchaseEndsUnpaid()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(coins: 100f, eagles: 5f);

                // The default tab: the piggy bank first, then the weapon pack of the player's tier (the
                // tier-2 pack waits until tier 1 is completed).
                List<PurchaseButtonBase> weapons = Buttons();
                Assert.Equal(2, weapons.Count);
                Assert.IsType<PurchaseButtonPiggyBank>(weapons[0]);
                Assert.Equal("AK-47", Text(weapons[1], "titleLabel").ToUpper());

                run.Click("TabCoins");
                List<PurchaseButtonBase> coins = Buttons();
                Assert.Equal(new[] { "coins", "coins", "eagles", "eagles" }, coins.Skip(1).Select(b => Text(b, "titleLabel")).ToArray());
                // The amounts as the button writes them (grouped as in sv-SE, with a no-break space).
                Assert.Equal("[F89501]5\u00A0000[FFFFFF] coins", Text(coins[1], "softLabel"));
                Assert.Contains("600", Text(coins[4], "hardLabel"));

                // Buying the coins with real money: the billing stand-in answers unpaid.
                Click(run, coins[1]);
                Assert.Equal(new[] { "PURCHASE FAILED", IAPsManagerError.PAYMENT_DECLINED }, Shown<ConfirmMonit>());
                Assert.Equal(100f, UserPreferences.SoftCurrency);
                Assert.Equal(5f, UserPreferences.HardCurrency);

                run.Click("TabBoosts");
                Assert.Equal("SUPPLY CRATE", Text(Buttons()[1], "titleLabel"));
            });
        }

        private static class IAPsManagerError
        {
            public const string PAYMENT_DECLINED = Galnovia.IAPs.IAPsManager.Error.PAYMENT_DECLINED;
        }

        [Theory]
        [InlineData(StoreScene.CoinsBigId, "TabCoins", 2)]
        [InlineData(StoreScene.AkPackId, "TabWeapons", 1)]
        public void APurchaseTheStoreLetsThroughIsStillRefusedByTheReceiptCheck(string productId, string tab, int index)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore();
                run.Click(tab);
                PurchaseButtonBase button = Buttons()[index];
                StandardPurchasingModule.TestPurchaseSucceeds(productId);
                Click(run, button);

                // ProcessPurchase got the purchase, the receipt check refused it: nothing is credited,
                // and a pack bought once stays on sale.
                Assert.Equal(new[] { "PURCHASE FAILED", Galnovia.IAPs.IAPsManager.Error.IAP_VERIFICATION_ERROR }, Shown<ConfirmMonit>());
                Assert.Equal(0f, UserPreferences.SoftCurrency);
                Assert.Equal(0f, UserPreferences.HardCurrency);
                Assert.False(PersistentDataAccessors.ItemIsBought(Scenes.Data.weapons.Find(w => w.itemKey == "ak-47")));
                Assert.False(PersistentData.GetBool(productId, false, PersistentData.StartTrackMode.notEncrypted));
                Assert.True(PMPurchaseController.Instance.GetProductInfoForID(productId).visibleInStore);
            });
        }

        [Fact]
        public void RestoreReportsThatNothingWasRestored()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore();
                run.Click("RestorePurchasesButton");
                run.Wait(1f);
                Assert.Equal(new[] { "PROBLEM", "Your purchases could not be restored." }, Shown<ConfirmMonit>());
                Assert.Equal(0f, UserPreferences.SoftCurrency);
                Assert.Null(Shown<SimpleMonit>());
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APackWithAWeaponAlreadyOwnedAsksFirst(bool confirm)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(saved: () => PersistentData.SetInt("ak-47", 1, true));
                PurchaseButtonBase pack = Buttons()[1];
                Click(run, pack);

                ConfirmRejectMonit warning = Object.FindObjectOfType<ConfirmRejectMonit>();
                Assert.True(warning != null && warning.gameObject.activeInHierarchy);
                Assert.Contains("already", Shown<ConfirmRejectMonit>()[1]);

                run.Click(confirm ? "confirmButton" : "cancelButton");
                run.Wait(1f);
                // Confirmed, the purchase goes on to billing (and is answered unpaid); cancelled, it never starts.
                string[] result = Shown<ConfirmMonit>();
                if (confirm) Assert.Equal(Galnovia.IAPs.IAPsManager.Error.PAYMENT_DECLINED, result[1]);
                else Assert.Null(result);
            });
        }
    
        /// <summary>The timed offer a weapon trial ends with (as ChallengeBalance asks for it): the m60 at 60% of its 6000 coins for an hour.</summary>
        private static void OfferM60(GameRun run)
        {
            WeaponItem m60 = Scenes.Data.weapons.Find(w => w.itemKey == "m60");
            PopupLoader.Instance.GetPopup<SpecialOfferPopup>(popup => popup.Show(m60, 60, "special promo", 3600, m60.availableSkins[1]));
            run.Wait(2f);
        }

        [Theory]
        [InlineData(4000f, true)]
        [InlineData(3599f, false)]
        public void ATimedOfferIsListedAndBoughtWithCoinsOrRefusedWithoutEnough(float coins, bool bought)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(coins: coins);
                OfferM60(run);
                Assert.Equal("40% OFF", SettingsTests.Find<UILabel>("headerText").text);
                run.Click("rejectButtonGO");
                run.Wait(1f);

                // The store lists the offer (after the piggy bank), with both prices and its countdown.
                run.Click("TabCoins");
                run.Click("TabWeapons");
                PurchaseButtonBase promo = Buttons()[1];
                Assert.IsType<PurchaseButtonPromo>(promo);
                Assert.Equal("3\u00A0600", Text(promo, "newPrice"));
                Assert.Equal("6\u00A0000", Text(promo, "oldPrice"));
                Assert.Matches("^(59min 5[0-9]s|1h 0min)$", promo.transform.Find("TimerBox/timer").GetComponent<UILabel>().text);

                Click(run, promo);
                WeaponItem m60 = Scenes.Data.weapons.Find(w => w.itemKey == "m60");
                Assert.Equal(bought, PersistentDataAccessors.ItemIsBought(m60));
                Assert.Equal(bought ? coins - 3600f : coins, UserPreferences.SoftCurrency);
                // Bought, the offer is over and leaves the list; short, the shortfall popup offers coins.
                Assert.Equal(bought ? 0 : 1, PeriodicalPromotions.GetCurrPromos().Count);
                Assert.Equal(bought ? 2 : 3, Buttons().Count);
                Assert.Equal(!bought, SettingsTests.Active("titleNotEnoughCoins"));
            });
        }

        /// <summary>The offer bought from its own popup, through the confirmation: 3600 coins paid, and the m60 keeps its price of 6000 afterwards.</summary>
        [Fact]
        public void ATimedOfferBoughtFromItsPopupLeavesTheWeaponsPriceAsItWas()
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(coins: 4000f);
                OfferM60(run);
                run.Click("confirmButtonGO");
                run.Wait(1f);
                run.Click("confirmButton");
                run.Wait(1f);
                WeaponItem m60 = Scenes.Data.weapons.Find(w => w.itemKey == "m60");
                Assert.True(PersistentDataAccessors.ItemIsBought(m60));
                Assert.Equal(400f, UserPreferences.SoftCurrency);
                Assert.Equal(6000, m60.Price);
            });
        }

        [Theory]
        [InlineData(-120, false)]
        [InlineData(60, true)]
        public void ASavedOfferIsListedUntilItsTimeIsOver(int secondsLeft, bool listed)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(saved: () =>
                {
                    // An offer of an earlier run: a pack of 900 coins for 5 eagles, started an hour ago.
                    VirtualGoodsPack pack = new VirtualGoodsPack { SoftCurrency = 900f, PackName = "COIN OFFER" };
                    TimePromotionData promo = PeriodicalPromotions.SetPromotion(new TradableGoods(pack, new Price { Value = 5f, CurrencyType = Currency.hard }), 3600 + secondsLeft, false);
                    PersistentData.SetLong(promo.ID + "_start", DailyChallengeController.localTime - 3600, true);
                });
                // The piggy bank and the weapon pack, and the offer while it runs.
                Assert.Equal(listed ? 3 : 2, Buttons().Count);
                Assert.Equal(listed ? 1 : 0, PeriodicalPromotions.GetCurrPromos().Count);
                // An offer that is over leaves no trace in the saved data.
                Assert.Equal(listed, PersistentData.HasKey("PeriodicalPromo_1"));
                if (listed) Assert.Equal("COIN OFFER", Text(Buttons()[1], "productName"));
            });
        }

        [Theory]
        [InlineData(0f, 100f, "200")]
        [InlineData(99950f, 100f, "100000")]
        public void CoinsEarnedFillThePiggyBankWithItsBonusUpToItsCap(float gathered, float earned, string shown)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenStore(saved: () =>
                {
                    if (gathered > 0f) PiggyBank.SoftCurrencyGathered = (int)(gathered / 2f);
                });
                UserPreferences.SoftCurrency += earned;
                run.Click("TabCoins");
                Assert.Equal(shown, Text(Buttons()[0], "stashedCoins"));
                Assert.Equal(earned, UserPreferences.SoftCurrency);
            });
        }
}
}
