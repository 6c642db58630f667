using Galnovia;
using GameHost;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Energy used, refilled over time, bought with hard currency. The refill clock is the
    /// device's clock (seconds since 1970, saved as the next refill's moment), so time passing
    /// while the game is closed is the saved moment lying that far back.
    /// </summary>
    public class EnergyTests
    {
        /// <summary>The saved moment of the next refill, as if that many seconds had passed since it was set.</summary>
        private static void SecondsPass(long seconds)
        {
            foreach (string key in new[] { "nextEnergyTimeLocal", "nextEnergyTimeServer" })
            {
                long next = long.Parse(PersistentData.GetString(key, "0", PersistentData.StartTrackMode.notEncrypted));
                if (next > 0) PersistentData.SetString(key, (next - seconds).ToString(), false);
            }
        }

        [Fact]
        public void SpentEnergyComesBackOnePointAnIntervalUpToTheMaximum()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                Assert.Equal("8 / 8", MenuPlay.Text("EnergyLabel"));
                Assert.False(MenuPlay.Active("BuyEnergyButton"));

                DailyChallengeController.UseEnergy(3);
                run.Wait(1f);
                Assert.Equal("5 / 8", MenuPlay.Text("EnergyLabel"));
                Assert.True(MenuPlay.Active("BuyEnergyButton"));
                long untilNext = DailyChallengeController.GetTimeUntilNextEnergy();
                Assert.InRange(untilNext, 5 * 60 - 3, 5 * 60);

                // Two intervals (and a second) later: two points back, the next one a full interval away.
                SecondsPass(untilNext + 5 * 60 + 1);
                run.Wait(1f);
                Assert.Equal(7, DailyChallengeController.GetCurrentEnergy());
                Assert.Equal("7 / 8", MenuPlay.Text("EnergyLabel"));
                Assert.InRange(DailyChallengeController.GetTimeUntilNextEnergy(), 5 * 60 - 3, 5 * 60);

                // An hour later: full, and no further.
                SecondsPass(3600);
                run.Wait(1f);
                Assert.Equal("8 / 8", MenuPlay.Text("EnergyLabel"));
                Assert.True(DailyChallengeController.HasMaxEnergy());
                Assert.False(MenuPlay.Active("BuyEnergyButton"));
                Assert.Equal(3, UserPreferences.LifetimeEnergyUsed);
            });
        }

        [Fact]
        public void WithNoEnergyLeftThePanelCountsDownToTheNextPoint()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                DailyChallengeController.UseEnergy(8);
                run.Wait(1f);
                Assert.Equal("0 / 8", MenuPlay.Text("EnergyLabel"));
                Assert.False(MenuPlay.Active("FullIcons"));
                Assert.Matches("^0[45]:[0-5][0-9]$", MenuPlay.Text("EnergyCounter"));

                // More than is left cannot be spent.
                DailyChallengeController.UseEnergy(1);
                Assert.Equal(0, DailyChallengeController.GetCurrentEnergy());
            });
        }

        /// <summary>
        /// A spent point fades its slot's icon out over the panel's fade time (0.1 s): by 0.15 s,
        /// before the slot's impact (0.2 s) swaps in the empty icon, it is gone.
        /// </summary>
        [Fact]
        public void ASpentPointsIconFadesOutWithinTheFadeTime()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                UISprite icon = Program.FindActive("FullIcons").transform.GetChild(0).GetComponent<UISprite>();
                DailyChallengeController.UseEnergy(1);
                run.Wait(0.15f);
                Assert.Equal(0f, icon.alpha);
            });
        }

        [Theory]
        [InlineData(50f, 8, 10f)]
        [InlineData(40f, 8, 0f)]
        [InlineData(39f, 2, 39f)]
        public void TheBuyButtonRefillsForFortyHardCurrency(float hard, int energyAfter, float hardAfter)
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start(hard);
                DailyChallengeController.UseEnergy(6);
                run.Wait(1f);

                run.Click("BuyEnergyButton");
                run.Wait(1f);
                NotEnoughEnergyPopup popup = MissionPlay.Popup<NotEnoughEnergyPopup>();
                Assert.True(popup != null && popup.buyEnergyTitle.activeSelf && !popup.notEnoughTitle.activeSelf);
                Assert.Equal("40", popup.requiredEagles.text);

                run.Click("RefillEnergyButton");
                run.Wait(1f);
                Assert.Equal(energyAfter, DailyChallengeController.GetCurrentEnergy());
                Assert.Equal(hardAfter, UserPreferences.HardCurrency);
                Assert.Equal(energyAfter + " / 8", MenuPlay.Text("EnergyLabel"));
            });
        }
    }
}
