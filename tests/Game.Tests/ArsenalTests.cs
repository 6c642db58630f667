/*
 * Drives the arsenal screen through full game runs, each test inside Isolated.Run: most start a
 * profile through OpenArsenal, click buttons, wait game time, then check currency, ownership,
 * equipped slots, upgrade deliveries and skins through PersistentDataAccessors and
 * UserPreferences. OpenArsenal seeds the save before the start unless an existing data dir is
 * reused, and DeliveryStarted builds on it to buy the m60, put it in the pistol slot and start its
 * first accuracy upgrade. Several tests quit and start again on the same data dir to check what
 * the profile kept. Each click is followed by a wait so popups and coroutines settle before the
 * asserts.
 */
using Galnovia;
using GameHost;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The arsenal: buying weapons, equipping them to a slot, upgrades with their timed delivery, skins.</summary>
    public class ArsenalTests
    {
        /// <summary>Starts on a profile past the tutorial with the coins and eagles given, and opens the arsenal on a category.</summary>
        internal static GameRun OpenArsenal(float coins, float eagles, string category, string dataDir = null, System.Action saved = null)
        {
            // With a dataDir the seeding action is null, so a reused profile keeps its own
            // currencies; a fresh one gets the coins and eagles first and then the optional saved
            // action, which can still change them.
            GameRun run = SettingsTests.StartInMenu(dataDir, dataDir != null ? null : SettingsTests.Saved(() =>
            {
                UserPreferences.SoftCurrency = coins;
                UserPreferences.HardCurrency = eagles;
                if (saved != null) saved();
            }), open: false);
            run.Click("ArsenalButton");
            run.Wait(2f);
            // Checked before any category click, so a run that never reached the arsenal fails
            // here rather than on a missing category button.
            Assert.Equal(ArsenalScene.Node, MonoSingleton<UIMap>.instance.CurrentView);
            // A null category leaves the arsenal on the category it opens with.
            if (category != null)
            {
                // Category buttons are named by prefix, e.g. "HEAVY" clicks "CategoryHEAVY".
                run.Click("Category" + category);
                run.Wait(1f);
            }
            return run;
        }

        /// <summary>
        /// Looks the UI Text up by its object name and reads its current string.
        /// </summary>
        internal static string Text(string name) { return SettingsTests.Find<Text>(name).text; }

        /// <summary>
        /// Matches the weapon data on itemKey, e.g. "m60".
        /// </summary>
        internal static WeaponItem Weapon(string key) { return Scenes.Data.weapons.Find(w => w.itemKey == key); }

        /// <summary>The confirmation popup's confirm button, when it shows.</summary>
        internal static void Confirm(GameRun run)
        {
            // The one-second wait lets the purchase or refusal that follows the confirmation
            // settle.
            run.Click("confirmButton");
            run.Wait(1f);
        }

        [Fact]
        public void BuyEquipUpgradeAndDressAWeaponAllSaved()
        {
            Isolated.Run(() =>
            {
                // Money trace for this test: 8000 coins, less 6000 for the m60 gives 2000, less
                // 200 for the upgrade gives 1800, less 500 for the skin gives 1300.
                GameRun run = OpenArsenal(8000f, 60f, "HEAVY");
                WeaponItem m60 = Weapon("m60");
                // The HEAVY category opens on the m60.
                Assert.Same(m60, ArsenalUI.instance.CurrentWeapon);
                Assert.Equal("6000", Text("MainButtonPriceText"));

                // Bought for coins after the confirmation, then put in the pistol (primary) slot.
                run.Click("MainButton");
                run.Wait(1f);
                // Nothing is paid until the confirmation is accepted; the coin check comes after
                // it.
                Confirm(run);
                Assert.Equal(2000f, UserPreferences.SoftCurrency);
                Assert.True(PersistentDataAccessors.ItemIsBought(m60));
                run.Click("PistolSlot");
                run.Wait(1f);
                Assert.Equal("m60", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                // Equipping to the pistol slot leaves the weapon slot without the m60.
                Assert.NotEqual("m60", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
                Assert.Equal(ArsenalMainStates.equipped, ArsenalUI.instance._currentMainArsenalState);

                // The cheapest stripe's upgrade (level 1: 200 coins) starts its one-minute delivery.
                Assert.Equal("200", Text("MainButtonPriceText"));
                run.Click("MainButton");
                run.Wait(1f);
                Assert.Equal(1800f, UserPreferences.SoftCurrency);
                Assert.True(SettingsTests.Active("DeliveryElement"));
                Assert.Equal(0, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                Assert.True(PersistentDataAccessors.IsWaitingForUpgradeDelivery(m60, "accuracy"));
                // After 50 of the 60 seconds the level is still 0 while the delivery runs.
                run.Wait(50f);
                Assert.Equal(0, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                // (The delivery's restore, which waits up to ten seconds for the server time, sets the
                // same due time again.)
                run.Wait(25f);
                // 50 + 25 = 75 seconds have passed, enough for the one-minute delivery plus the
                // restore's wait.
                Assert.Equal(1, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                Assert.False(PersistentDataAccessors.IsWaitingForUpgradeDelivery(m60, "accuracy"));
                Assert.False(SettingsTests.Active("DeliveryElement"));

                // A skin bought for coins and worn.
                run.Click("SkinsButton");
                run.Wait(1f);
                run.Click("Skin1");
                Assert.Equal("500", Text("SkinCostText"));
                run.Click("BuySkinButton");
                run.Wait(1f);
                Confirm(run);
                Assert.Equal(1300f, UserPreferences.SoftCurrency);
                Assert.Equal("m60_desert", PersistentDataAccessors.GetEquippedSkin("m60"));
                // The next start reuses run.DataDir, so every assert below reads the saved
                // profile.
                run.Quit();

                // All of it found again on the next start.
                GameRun.Start(run.DataDir).Wait(20f);
                Assert.Equal(1300f, UserPreferences.SoftCurrency);
                Assert.True(PersistentDataAccessors.ItemIsBought(m60));
                // The m60 was put in the pistol slot, and GetPrimaryWeapon returns it here.
                Assert.Equal("m60", EquipmentManager.Instance.GetPrimaryWeapon().itemKey);
                Assert.Equal(1, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                Assert.Equal("m60_desert", PersistentDataAccessors.GetEquippedSkinItem(m60).uniqueKey);
                Assert.False(PersistentDataAccessors.IsSkinLocked("m60_desert"));
            });
        }
    
        /// <summary>
        /// A weapon bought and put in the pistol slot, its first upgrade's delivery started (200 coins);
        /// with serverAnswers, started while that server time is known (the game's own retry loop stopped).
        /// </summary>
        internal static GameRun DeliveryStarted(float coins, float eagles, System.Action serverAnswers = null)
        {
            // Needs at least 6200 coins: 6000 for the m60 and 200 for the first upgrade; callers
            // pass 8000.
            GameRun run = OpenArsenal(coins, eagles, "HEAVY");
            if (serverAnswers != null)
            {
                // The GetTimeStamp coroutines are stopped on the main thread before serverAnswers
                // runs, so the game's retries cannot replace the server time the test supplies.
                Frames.OnMainThread(MonoSingleton<GetTimeStamp>.instance.StopAllCoroutines);
                serverAnswers();
            }
            // First MainButton buys (after Confirm), the slot click equips, and the second
            // MainButton starts the upgrade; the steps must stay in this order because the
            // button's action follows the weapon's state.
            run.Click("MainButton");
            run.Wait(1f);
            Confirm(run);
            run.Click("PistolSlot");
            run.Wait(1f);
            run.Click("MainButton");
            run.Wait(1f);
            Assert.True(PersistentDataAccessors.IsWaitingForUpgradeDelivery(Weapon("m60"), "accuracy"));
            return run;
        }

        /// <summary>
        /// Rows: the m60 at 6000 coins with 5999 is short of coins; the second SNIPER weapon with
        /// 39 eagles is short of eagles; with exactly 40 eagles it is bought and leaves 0.
        /// </summary>
        [Theory]
        [InlineData("HEAVY", 0, 5999f, 100f, true)]
        [InlineData("SNIPER", 1, 5000f, 39f, false)]
        [InlineData("SNIPER", 1, 0f, 40f, null)]
        public void AWeaponIsBoughtWithItsCurrencyAndRefusedWithoutEnough(string category, int page, float coins, float eagles, bool? shortOfCoins)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenArsenal(coins, eagles, category);
                // Each NextArrow click moves one weapon within the category; a single wait follows
                // all of them.
                for (int i = 0; i < page; i++) run.Click("NextArrow");
                run.Wait(1f);
                WeaponItem weapon = ArsenalUI.instance.CurrentWeapon;
                run.Click("MainButton");
                run.Wait(3f);

                // A null shortOfCoins marks the row where the currency is enough.
                if (shortOfCoins == null)
                {
                    // Enough eagles: the confirmation, then the eagles paid and the slot choice.
                    Confirm(run);
                    Assert.Equal(0f, UserPreferences.HardCurrency);
                    Assert.True(PersistentDataAccessors.ItemIsBought(weapon));
                    Assert.True(SettingsTests.Active("SlotSelection"));
                    return;
                }
                // Short: the shortfall popup offers the currency that is missing, nothing is paid or bought.
                Assert.True(SettingsTests.Active(shortOfCoins.Value ? "titleNotEnoughCoins" : "titleNotEnoughtEagles"));
                Assert.False(SettingsTests.Active(shortOfCoins.Value ? "titleNotEnoughtEagles" : "titleNotEnoughCoins"));
                // A refused purchase never opens the confirmation popup.
                Assert.Null(Program.FindActive("ConfirmationPopup(Clone)"));
                Assert.Equal(coins, UserPreferences.SoftCurrency);
                Assert.Equal(eagles, UserPreferences.HardCurrency);
                Assert.False(PersistentDataAccessors.ItemIsBought(weapon));
            });
        }

        /// <summary>
        /// The other slot is seeded with the uzi, which must stay there whichever slot gets the
        /// ssg08.
        /// </summary>
        [Theory]
        [InlineData("WeaponSlot", "weapon", "pistol")]
        [InlineData("PistolSlot", "pistol", "weapon")]
        public void AnOwnedWeaponIsEquippedToTheChosenSlot(string slot, string chosen, string other)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenArsenal(0f, 0f, "SNIPER", saved: () =>
                {
                    // Marks the ssg08 as owned, which the bought state asserted below depends on.
                    PersistentData.SetInt("ssg08", 1, true);
                    PersistentDataAccessors.EquipItemToSlot(other, "uzi");
                });
                Assert.Equal(ArsenalExtendedStates.bought, ArsenalUI.instance._currentArsenalState);
                run.Click("MainButton");
                run.Wait(1f);
                run.Click(slot);
                run.Wait(1f);
                Assert.Equal("ssg08", PersistentDataAccessors.GetEquippedItemInSlot(chosen));
                Assert.Equal("uzi", PersistentDataAccessors.GetEquippedItemInSlot(other));
                Assert.Equal(ArsenalMainStates.equipped, ArsenalUI.instance._currentMainArsenalState);
                Assert.False(SettingsTests.Active("SlotSelection"));
            });
        }

        [Fact]
        public void AnUpgradeWithoutEnoughCoinsIsOfferedCoinsAndNotStarted()
        {
            Isolated.Run(() =>
            {
                // 6100 coins leave 100 after the 6000 purchase, below the 200 the first upgrade
                // costs.
                GameRun run = OpenArsenal(6100f, 0f, "HEAVY");
                run.Click("MainButton");
                run.Wait(1f);
                Confirm(run);
                run.Click("PistolSlot");
                run.Wait(1f);
                Assert.Equal(100f, UserPreferences.SoftCurrency);
                run.Click("MainButton");
                run.Wait(3f);
                Assert.True(SettingsTests.Active("titleNotEnoughCoins"));
                Assert.Equal(100f, UserPreferences.SoftCurrency);
                Assert.False(PersistentDataAccessors.IsWaitingForUpgradeDelivery(Weapon("m60"), "accuracy"));
                Assert.False(SettingsTests.Active("DeliveryElement"));
            });
        }

        [Fact]
        public void ARewardedVideoHalvesTheDeliveryTime()
        {
            Isolated.Run(() =>
            {
                // No eagles needed: the rewarded video pays for the speed-up, not currency.
                GameRun run = DeliveryStarted(8000f, 0f);
                WeaponItem m60 = Weapon("m60");
                // Some time into the delivery (past the delivery's restore at its first start).
                run.Wait(12f);
                long before = PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy");
                run.Click("FastDeliveryButton");
                run.Wait(5f);
                long after = PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy");
                // Accepts a window around half the earlier time left, e.g. before = 48 allows 22
                // to 25.
                Assert.InRange(after, before / 2 - 2, before / 2 + 1);
                Assert.False(SettingsTests.Active("FastDeliveryButton"));
                // Delivered at the halved time, well before the full one.
                run.Wait(27f);
                Assert.Equal(1, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                Assert.False(PersistentDataAccessors.IsWaitingForUpgradeDelivery(m60, "accuracy"));
            });
        }

        [Fact]
        public void ADeliveryMadeOnServerTimeLeavesNoDueTimeForTheNextOfItsStat()
        {
            Isolated.Run(() =>
            {
                // The first accuracy upgrade is delivered while the server time is known.
                GameRun run = DeliveryStarted(8000f, 0f, FacebookTests.TimeServerAnswers);
                // isSync being true confirms the server time was known when the delivery started.
                Assert.True(DailyChallengeController.isSync);
                // 74 seconds cover the one-minute delivery with a margin.
                run.Wait(74f);
                WeaponItem m60 = Weapon("m60");
                Assert.Equal(1, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                run.Quit();

                // The next start has no server time: the second one (five minutes) is halved from its own time.
                run = OpenArsenal(0f, 0f, "HEAVY", run.DataDir);
                // Stripe0 is selected before MainButton starts the next upgrade, whose time the
                // accuracy asserts below read.
                run.Click("Stripe0");
                run.Click("MainButton");
                run.Wait(12f);
                long before = PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy");
                // The five-minute delivery is 300 seconds; the range leaves room for the 12-second
                // wait.
                Assert.InRange(before, 280, 300);
                run.Click("FastDeliveryButton");
                run.Wait(5f);
                Assert.InRange(PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy"), before / 2 - 2, before / 2 + 1);
                // The level is still 1: halving only shortens the second delivery, it does not
                // finish it.
                Assert.Equal(1, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
            });
        }

        [Fact]
        public void AFasterDeliveryAfterARestartWithoutServerTimeHalvesTheLocalTimeLeft()
        {
            Isolated.Run(() =>
            {
                // Started while the server time (days before this machine's clock) is known: its server due time is kept too.
                GameRun run = DeliveryStarted(8000f, 0f, ShootingRangeTests.ServerAnswers);
                // The server time was known when the delivery started, so a server due time was
                // saved too.
                Assert.True(DailyChallengeController.isSync);
                run.Quit();

                // The next start, a new process, has no server time: the rewarded video halves the time left on the local clock.
                ProfileRun.Device(run.DataDir);
                run = OpenArsenal(0f, 0f, "HEAVY", run.DataDir);
                run.Click("Stripe0");
                run.Wait(12f);
                WeaponItem m60 = Weapon("m60");
                long before = PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy");
                run.Click("FastDeliveryButton");
                run.Wait(5f);
                Assert.InRange(PersistentDataAccessors.TimeUntilUpgradeDelivery(m60, "accuracy"), before / 2 - 2, before / 2 + 1);
            });
        }

        /// <summary>
        /// Rows: with 5 eagles the skip is paid and leaves 4; with 0 it is refused and the delivery
        /// keeps running.
        /// </summary>
        [Theory]
        [InlineData(5f, true)]
        [InlineData(0f, false)]
        public void SkippingTheDeliveryCostsEaglesForTheTimeLeft(float eagles, bool delivered)
        {
            Isolated.Run(() =>
            {
                GameRun run = DeliveryStarted(8000f, eagles);
                WeaponItem m60 = Weapon("m60");
                // One eagle a minute: a minute left costs one.
                Assert.Equal("1", Text("DeliverySkipCostText"));
                run.Click("SkipNowForEaglesButton");
                run.Wait(3f);
                // Level, eagles and waiting state all flip together or not at all, depending on
                // whether the skip was paid.
                Assert.Equal(delivered ? 1 : 0, PersistentDataAccessors.IsItemUpgraded(m60, "accuracy"));
                Assert.Equal(delivered ? eagles - 1f : eagles, UserPreferences.HardCurrency);
                Assert.Equal(!delivered, PersistentDataAccessors.IsWaitingForUpgradeDelivery(m60, "accuracy"));
                if (!delivered) Assert.True(SettingsTests.Active("titleNotEnoughtEagles"));
            });
        }

        /// <summary>
        /// Rows: skin 2 costs 30 eagles, refused at 29 and paid down to 0 at 30; skin 1 is unlocked
        /// beforehand and only worn, at no cost.
        /// </summary>
        [Theory]
        [InlineData(2, 29f, false, false)]
        [InlineData(2, 30f, false, true)]
        [InlineData(1, 0f, true, true)]
        public void ASkinIsBoughtWithItsCurrencyOrEquippedWhenOwned(int skin, float eagles, bool owned, bool equipped)
        {
            Isolated.Run(() =>
            {
                GameRun run = OpenArsenal(0f, eagles, "SMG", saved: () =>
                {
                    PersistentDataAccessors.EquipItemToSlot("weapon", "uzi");
                    if (owned) PersistentDataAccessors.UnlockSkin("uzi_desert");
                });
                WeaponItem uzi = Weapon("uzi");
                run.Click("SkinsButton");
                run.Wait(1f);
                run.Click("Skin" + skin);
                // Fetched before the clicks with inactive objects included, so the status label is
                // found even while hidden.
                UUIExtendedLocalize status = GameObject.Find("Skin" + skin).transform.Find("SkinStatus").GetComponentInChildren<UUIExtendedLocalize>(true);
                if (owned)
                {
                    // An owned skin is only put on.
                    Assert.False(SettingsTests.Active("BuySkinButton"));
                    run.Click("EquipSkinButton");
                }
                else
                {
                    Assert.True(SettingsTests.Active("SkinHardIcon"));
                    run.Click("BuySkinButton");
                    run.Wait(3f);
                    // The shortfall popup replaces the confirmation when eagles are short, so
                    // Confirm runs only for the row that buys.
                    if (equipped) Confirm(run);
                    else Assert.True(SettingsTests.Active("titleNotEnoughtEagles"));
                }
                run.Wait(1f);
                string key = uzi.availableSkins[skin].uniqueKey;
                // An unequipped skin reads back as the empty string.
                Assert.Equal(equipped ? key : string.Empty, PersistentDataAccessors.GetEquippedSkin("uzi"));
                Assert.Equal(!equipped, PersistentDataAccessors.IsSkinLocked(key));
                // Only buying skin 2 spends eagles; the owned skin 1 leaves the balance unchanged.
                Assert.Equal(equipped && skin == 2 ? 0f : eagles, UserPreferences.HardCurrency);
                // The uzi sits in a slot: re-equipping it hides the panel, and the skin's status is still set.
                Assert.DoesNotContain(run.Log, l => l.Contains("at SkinsUI.CheckAndUpdateButtonStatus"));
                if (equipped)
                    Assert.Equal("arsenalequipped", status.key);
            });
        }

        [Fact]
        public void TheOverviewShowsBothSlotsAndSwapsThem()
        {
            Isolated.Run(() =>
            {
                // Seeds the ssg08 as owned and fills both slots, so the overview has two weapons
                // to show and swap.
                GameRun run = SettingsTests.StartInMenu(null, SettingsTests.Saved(() =>
                {
                    PersistentData.SetInt("ssg08", 1, true);
                    PersistentDataAccessors.EquipItemToSlot("weapon", "uzi");
                    PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
                }), open: false);
                run.Click("MenuButton");
                run.Click("Hub_overview");
                run.Wait(2f);
                // The top labels show the weapon slot and the bottom labels the pistol slot.
                Assert.Equal("UZI", SettingsTests.Find<UILabel>("topName").text);
                Assert.Equal("SSG 08", SettingsTests.Find<UILabel>("bottomName").text);
                // Power is shown as the plain number, the maximum with a leading slash.
                Assert.Equal(Weapon("uzi").WeaponPower.ToString(), SettingsTests.Find<UILabel>("topTotalPowerValue").text);
                Assert.Equal("/" + Weapon("ssg08").MaxWeaponPower, SettingsTests.Find<UILabel>("bottomMaxPowerValue").text);

                // The swap is asserted with no wait, right after the click, both in the saved
                // slots and in the labels.
                run.Click("SwitchWeaponsButton");
                Assert.Equal("ssg08", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
                Assert.Equal("uzi", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                Assert.Equal("SSG 08", SettingsTests.Find<UILabel>("topName").text);
                Assert.Equal("UZI", SettingsTests.Find<UILabel>("bottomName").text);
            });
        }
}
}
