/*
 * Exercises the mission HUD's consumable items end to end. Each test runs inside Isolated.Run and
 * starts a mission through MissionPlay.Start with a setup lambda that writes saved item amounts,
 * harbor progress or hard currency. It then clicks HUD objects by name, which also runs a frame,
 * and advances time with Wait. Results are read back from the saved amounts in
 * PersistentDataAccessors, the equipment inventory, UserPreferences and the player's health and
 * weapon components. The theories' parameters are only strings, integers and booleans, which
 * Isolated copies into the fresh run, so every row starts from a clean game.
 */
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The in-mission items (boost buttons, powerups, reminders) used from the HUD.</summary>
    public class ItemsTests
    {
        /// <summary>
        /// Reads a label's text by object name. The object must be active, because FindActive
        /// yields null for one that is not, as other assertions here rely on.
        /// </summary>
        private static string Count(string label) { return Program.FindActive(label).GetComponent<UILabel>().text; }

        [Fact]
        public void AnOwnedBoostIsUsedAndConsumedAndWithNoneOwnedTheStoreIsOffered()
        {
            Isolated.Run(() =>
            {
                // Starts world 0, mission 0. The lambda seeds the saved inventory, so the HUD
                // counts start from these values.
                GameRun run = MissionPlay.Start(0, 0, () =>
                {
                    PersistentDataAccessors.SetItemAmount("medkit", 2);
                    PersistentDataAccessors.SetItemAmount("adrenaline", 0);
                    PersistentDataAccessors.SetItemAmount("kevlar_health", 2);  // kevlar upgraded twice
                });
                PlayerHealth health = PlayerManager.instance.playerHealth;
                Assert.Equal("2", Count("MedkitsCount"));

                // The upgraded kevlar adds its health to the player's; at full health the medkit is refused and kept.
                Assert.Equal(UserPreferences.PlayerHP + 5f, health.HealthValue);
                // Health is a fraction of HealthValue, so 1 means full; clicking a medkit here
                // leaves the inventory at 2.
                Assert.Equal(1f, health.Health);
                run.Click("MedkitButton");
                Assert.Equal(2, EquipmentManager.Instance.GetInventoryItemCount(MissionEndScene.Items.medkit));

                // Hurt, it heals half of the starting health and is used up.
                health.TakeDamage(0.6f * health.HealthValue, Vector3.zero);
                float hurt = health.Health;
                run.Click("MedkitButton");
                // For example, taking 0.6 of the maximum leaves 0.4, and the medkit adds 0.5 to
                // give 0.9. Min caps any heal past full at 1, and the comparison is to 3 decimals.
                Assert.Equal(Mathf.Min(1f, hurt + 0.5f), health.Health, 3);
                Assert.Equal(1, EquipmentManager.Instance.GetInventoryItemCount(MissionEndScene.Items.medkit));
                Assert.Equal("1", Count("MedkitsCount"));

                // None owned: the game holds and the store offers the adrenaline's pack; closed, nothing is bought.
                float eagles = UserPreferences.HardCurrency;
                run.Click("AdrenalineButton");
                Assert.True(PlayerManager.instance.paused);
                // The store popup is looked up only after 2.5 s of frames have run.
                run.Wait(2.5f);
                PurchasePopup store = MissionPlay.Popup<PurchasePopup>();
                Assert.NotNull(store);
                Assert.True(store.gameObject.activeInHierarchy);
                Assert.Equal("5X ADRENALINE", Count("titleLabel"));
                run.Click("PurchaseExitButton");
                run.Wait(0.5f);
                Assert.False(PlayerManager.instance.paused);
                Assert.Equal(0, EquipmentManager.Instance.GetInventoryItemCount(MissionEndScene.Items.adrenaline));
                Assert.Equal(eagles, UserPreferences.HardCurrency);
            });
        }

        [Theory]
        [InlineData("GrenadeButton", "grenade")]
        [InlineData("AdrenalineButton", "adrenaline")]
        public void AGrenadeIsThrownAndAnAdrenalineShotSlowsTimeEachUsingOneUp(string button, string key)
        {
            Isolated.Run(() =>
            {
                // Two are owned, so one click should leave exactly one.
                GameRun run = MissionPlay.Start(0, 0, () => PersistentDataAccessors.SetItemAmount(key, 2));
                run.Wait(1f);
                int grenades = UserPreferences.LifeTimeGrenade;

                run.Click(button);
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(Resources.Load<GearItem>("Items/" + key)));
                // The grenade row ends here. The return leaves only the lambda, so the slow-motion
                // checks below run only for adrenaline.
                if (key == "grenade")
                {
                    Assert.Equal(grenades + 1, UserPreferences.LifeTimeGrenade);
                    return;
                }
                // The syringe goes in, then bullet time runs at a quarter speed for the item's 6 s.
                run.Wait(2f);
                Assert.True(PlayerManager.instance.slowMotionIsApplied);
                Assert.Equal(TimeScaleController.SLOW_MOTION_BOOST_SCALE, Time.timeScale);
                // The 2 s wait plus these 6 s cover the syringe and the whole effect, after which
                // the time scale must be back at 1.
                run.Wait(6f);
                Assert.False(PlayerManager.instance.slowMotionIsApplied);
                Assert.Equal(1f, Time.timeScale);
            });
        }

        /// <summary>
        /// Each row gives the world, the harbor primary missions reached (zero-based, so 2 is the
        /// third), the grenades owned, and whether the boost buttons show. All three buttons are
        /// checked against the same flag, so they must show or hide together.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, false)]   // before the third harbor mission is reached, no boosts...
        [InlineData(0, 1, 0, false)]
        [InlineData(0, 1, 1, true)]    // ...unless one is owned
        [InlineData(0, 2, 0, true)]
        [InlineData(1, 0, 0, true)]    // other worlds always show them
        public void TheBoostButtonsShowFromTheThirdHarborMissionOrWithABoostOwned(int world, int reached, int grenades, bool shown)
        {
            Isolated.Run(() =>
            {
                MissionPlay.Start(world, 0, () =>
                {
                    MissionPlay.Harbor.CurrentPrimary = reached;
                    PersistentDataAccessors.SetItemAmount("grenade", grenades);
                });
                foreach (string button in new[] { "GrenadeButton", "MedkitButton", "AdrenalineButton" })
                    Assert.Equal(shown, Program.FindActive(button) != null);
            });
        }

        [Fact]
        public void LowHealthShowsTheMedkitReminderOnceAMissionFromTheThird()
        {
            Isolated.Run(() =>
            {
                // Mission index 2 with two primaries reached puts the player on the third harbor
                // mission, where this reminder applies.
                GameRun run = MissionPlay.Start(0, 2, () => MissionPlay.Harbor.CurrentPrimary = 2);
                Animator reminder = Program.FindActive("MedkitReminder").GetComponent<Animator>();
                PlayerHealth health = PlayerManager.instance.playerHealth;

                health.TakeDamage(health.HealthValue - 5f, Vector3.zero);    // 5 left: above the mark
                Assert.False(reminder.GetBool("ShowReminder"));
                health.TakeDamage(2f, Vector3.zero);                         // 3 left
                // So the trigger mark lies between 3 and 5 points left. Each show is counted in
                // saved data, and this first one makes the count 1.
                Assert.True(reminder.GetBool("ShowReminder"));
                Assert.Equal(1, Galnovia.PersistentData.GetInt("MedkitReminderShowCountKey"));
            });
        }

        [Fact]
        public void TheBruteComingOnShowsTheGrenadeReminderWithAFreeGrenadeUntilOneIsThrown()
        {
            Isolated.Run(() =>
            {
                // No grenades are owned, so the count of 1 checked below can only come from the
                // reminder's free grenade.
                GameRun run = MissionPlay.Start(0, 2, () => MissionPlay.Harbor.CurrentPrimary = 2);
                Assert.Equal("0", Count("GrenadesCount"));
                // The kills made through MissionEndTests.KillEnemies, plus 2 s, bring on the
                // reminder. Its highlight must stay until a grenade is thrown.
                MissionEndTests.KillEnemies(run, 4, true);
                run.Wait(2f);
                Assert.True(Program.FindActive("GrenadeReminder").GetComponent<Animator>().GetBool("ShowReminder"));
                Assert.NotNull(Program.FindActive("GrenadeHighlight"));
                Assert.Equal("1", Count("GrenadesCount"));
                run.Click("GrenadeButton");
                run.Wait(1f);
                Assert.Null(Program.FindActive("GrenadeHighlight"));
            });
        }

        [Fact]
        public void APowerupIsSoldOnlyForTheCurrentUsePriceWhichDoublesWithEachUse()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(0, 0, () => PersistentDataAccessors.SetItemAmount("mega_clip", 5));
                PowerupButton button = Program.FindActive("PowerupButton").GetComponent<PowerupButton>();
                PowerupItem dieHard = MissionEndScene.Items.dieHard;
                // uses so far, eagles held, bought: the use price goes 2, 4, 8, 16 and stays at 16
                int[] uses = { 0, 0, 1, 3, 4 };
                float[] eagles = { 1f, 2f, 3f, 16f, 15f };
                bool[] bought = { false, true, false, true, false };
                // used carries over between rows, so uses holds running totals: row 3 adds one
                // use, row 4 adds two, row 5 adds one. The five mega clips seeded above cover
                // these four uses.
                int used = 0, owned = 0;
                for (int i = 0; i < uses.Length; i++)
                {
                    for (; used < uses[i]; used++) button.UsePowerup(MissionEndScene.Items.megaClip);
                    UserPreferences.HardCurrency = eagles[i];
                    // Traced by row: price 2 with 1 eagle fails; price 2 with 2 eagles buys; after
                    // one use the price is 4, so 3 eagles fail; after three uses 16 eagles buy at
                    // 16; after the fourth use the price stays 16, so 15 fail.
                    Assert.Equal(bought[i], PersistentDataAccessors.BuyPowerup(dieHard));
                    if (bought[i]) owned++;
                    Assert.Equal(owned, PersistentDataAccessors.AmountOfItem(dieHard));
                    // Charging dieHard.Price here requires that price to track the current use
                    // price, which is 2 in row 2 and 16 in row 4.
                    Assert.Equal(bought[i] ? eagles[i] - dieHard.Price : eagles[i], UserPreferences.HardCurrency);
                }
            });
        }

        [Fact]
        public void ThePickersShopEntryBuysAPowerupWithEaglesAndWithoutThemOffersTheStore()
        {
            Isolated.Run(() =>
            {
                // Three eagles pay for one die_hard at its first price of 2, but not for a second
                // one.
                GameRun run = MissionPlay.Start(0, 0, () => UserPreferences.HardCurrency = 3f);
                PowerupItem dieHard = MissionEndScene.Items.dieHard;
                run.Click("PowerupButton");
                Assert.Equal("2", Count("Price_die_hard"));
                Assert.Equal("0", Count("Count_die_hard"));

                // None owned, 3 eagles: the buy click offers the item; confirmed, one is bought for its price of 2.
                run.Click("Buy_die_hard");
                run.Wait(1f);
                run.Click("confirmButton");
                run.Wait(1f);
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(dieHard));
                Assert.Equal(1f, UserPreferences.HardCurrency);
                Assert.Equal("1", Count("Count_die_hard"));

                // 1 eagle left: the store of eagles is offered; closed, nothing is bought.
                run.Click("Buy_die_hard");
                // The eagle store is looked up only after 3 s of frames.
                run.Wait(3f);
                PurchasePopup store = MissionPlay.Popup<PurchasePopup>();
                Assert.True(store != null && store.gameObject.activeInHierarchy);
                run.Click("PurchaseExitButton");
                run.Wait(1f);
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(dieHard));
                Assert.Equal(1f, UserPreferences.HardCurrency);

                // The bought one is used from the picker.
                run.Click("Use_die_hard");
                Assert.True(PlayerManager.instance.playerHealth.HasImmortal);
                Assert.Equal(0, PersistentDataAccessors.AmountOfItem(dieHard));
            });
        }

        /// <summary>
        /// Pairs each powerup key with the HUD icon that is present only while that powerup's
        /// effect runs.
        /// </summary>
        public static TheoryData<string, string> Powerups = new TheoryData<string, string>
        {
            { "die_hard", "ImmortalityIcon" },
            { "mega_clip", "UnlimitedAmmoIcon" },
            { "awesome_ammo", "DoubleDamageIcon" },
        };

        [Theory]
        [MemberData(nameof(Powerups))]
        public void APowerupFromThePickerWorksForItsTimeThenTheButtonCoolsDown(string key, string icon)
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start(0, 0, () => PersistentDataAccessors.SetItemAmount(key, 2));
                PlayerWeapon weapon = PlayerManager.instance.playerWeapon;
                PlayerHealth health = PlayerManager.instance.playerHealth;
                float damage = weapon.CurrentDamage;
                // A fresh run starts the use price at 2, and each use doubles it, as checked after
                // the use below.
                Assert.Equal(2, PowerupButton.boostUsePrice);

                run.Click("PowerupButton");
                run.Click("Use_" + key);
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(Resources.Load<GearItem>("Items/" + key)));
                Assert.NotNull(Program.FindActive(icon));
                Assert.Equal(4, PowerupButton.boostUsePrice);  // the next one costs double
                if (key == "die_hard") Assert.True(health.HasImmortal);
                // Unlimited ammo shows as more than 1000 bullets left; after the effect ends, the
                // count must fall below 1000.
                if (key == "mega_clip") Assert.True(weapon.CurrentWeaponBulletsLeft > 1000);
                if (key == "awesome_ammo") Assert.Equal(damage * 2f, weapon.CurrentDamage);

                // While it runs and through the cooldown the button takes no click.
                run.Click("PowerupButton");
                Assert.Null(Program.FindActive("PowerupPicker"));

                // By 12 s the effect has ended and the button shows its buy icon. By 23 s in all,
                // the cooldown is over and the click opens the picker again.
                run.Wait(12f);
                Assert.NotNull(Program.FindActive("BuyPowerupIcon"));
                Assert.Null(Program.FindActive(icon));
                if (key == "die_hard") Assert.False(health.HasImmortal);
                if (key == "mega_clip") Assert.True(weapon.CurrentWeaponBulletsLeft < 1000);
                if (key == "awesome_ammo") Assert.Equal(damage, weapon.CurrentDamage);
                run.Wait(11f);
                run.Click("PowerupButton");
                Assert.NotNull(Program.FindActive("PowerupPicker"));
            });
        }
    }
}
