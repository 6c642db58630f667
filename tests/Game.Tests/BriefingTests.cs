/*
 * Drives the game from the mission map into the Harbor scene and checks what each briefing does
 * there. The popup briefing and the story briefing must each start the mission once, counted
 * through the "ChallengeStarted" event. The weapon trial draws a weapon, charges one hard currency
 * per reroll and starts the mission with the weapon kept. Launch and LaunchTrial share one path:
 * open the card, click start, wait three seconds, check the scene. LaunchTrial first backdates the
 * saved trial timestamp so the trial is open. The weights test edits the shared TrialWeights array
 * and puts the old values back in finally.
 */
using System.Collections.Generic;
using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The mission's briefing (popup, story, weapon trial) and its start of the mission.</summary>
    public class BriefingTests
    {
        /// <summary>From the map's card to the mission scene, with a weapon strong enough for no warning.</summary>
        private static GameRun Launch(string button, float hardCurrency = 0f)
        {
            // The f2000 goes in the slot LaunchTrial calls secondary, which is what keeps the
            // strength warning from appearing before the mission.
            GameRun run = MenuPlay.Start(hardCurrency, "f2000");
            MenuPlay.OpenMission(run, button);
            run.Click(MissionMapScene.StartButton);
            // Three seconds covers the scene load; if the start is refused the game stays in the
            // menu and the assert below fails the calling test at once.
            run.Wait(3f);
            Assert.Equal("Harbor", GameRun.ActiveScene);
            return run;
        }

        private static int Started(GameRun run, string okButton)
        {
            // Counts ChallengeStarted events within one second of the click. One means the button
            // started the mission exactly once, zero that it did nothing, two a double start.
            int started = 0;
            // The delegate is held in a local so Unregister gets the very instance that was
            // registered; a second lambda written there would be a different delegate object.
            EvtDelegate onStarted = () => started++;
            Evt.Register("ChallengeStarted", onStarted);
            run.Click(okButton);
            run.Wait(1f);
            // Unregistering stops this counter from counting starts raised by later steps.
            Evt.Unregister("ChallengeStarted", onStarted);
            return started;
        }

        [Fact]
        public void ThePopupBriefingShowsTheMissionAndOkStartsIt()
        {
            Isolated.Run(() =>
            {
                GameRun run = Launch("harbor_primary0");
                InGameBriefing briefing = MissionPlay.Popup<InGameBriefing>();
                // Needs both the object and an active hierarchy: a loaded but hidden briefing
                // would fail here.
                Assert.True(briefing != null && briefing.gameObject.activeInHierarchy);
                Assert.Equal("MISSION 1", MenuPlay.Text("BriefingMissionName"));
                Assert.Equal("Take out the enemies.", MenuPlay.Text("BriefingDescription"));
                // harbor_primary0 is not a story mission, so the story briefing stays inactive;
                // the story test below checks the opposite case.
                Assert.False(MenuPlay.Active("StoryBriefing"));

                Assert.Equal(1, Started(run, "BriefingOkButton"));
                // Closed as a popup (hidden and unloaded), so it no longer counts as displayed and
                // holds back the popups queued after it.
                Assert.Null(MissionPlay.Popup<InGameBriefing>());
                // The reference taken before the click now compares equal to null, which for a
                // Unity object means it was destroyed, not only hidden.
                Assert.True(briefing == null);
            });
        }

        [Fact]
        public void AStoryMissionShowsTheStoryBriefingWhoseOkStartsItOnce()
        {
            Isolated.Run(() =>
            {
                GameRun run = Launch("harbor_specop0");
                // The card chosen is a story mission, so the story briefing replaces the popup;
                // the next two lines check that one shows and the other is never loaded.
                Assert.True(MissionMapScene.StoryMission.useStoryBriefing);
                Assert.True(MenuPlay.Active("StoryBriefing"));
                Assert.Null(MissionPlay.Popup<InGameBriefing>());

                // A single start from StoryOkButton; a count of two would mean both the story and
                // the popup path started it.
                Assert.Equal(1, Started(run, "StoryOkButton"));
                Assert.False(MenuPlay.Active("StoryBriefing"));
            });
        }

        private static string TrialWeapon() { return MenuPlay.Text("TrialWeaponName"); }

        /// <summary>A reroll: the click, then its animation (the new weapon comes halfway, the button is free at the end).</summary>
        private static void Reroll(GameRun run)
        {
            run.Click("TrialRerollButton");
            // The extra 0.1 s lets the animation end, so the label already holds the new weapon
            // and the button takes the next click.
            run.Wait(MissionMapScene.RerollLength + 0.1f);
        }

        /// <summary>
        /// Maps an item key to the localized name shown on TrialWeaponName, so keys can be compared
        /// with the label.
        /// </summary>
        private static string NameOf(string key) { return Scenes.Data.weapons.Find(w => w.itemKey == key).LocalizedName; }

        /// <summary>While the next trial waits, its map button and its card count the time down.</summary>
        [Fact]
        public void WhileTheNextTrialWaitsItsButtonAndCardCountDown()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                // Unlock moment 125 s ahead, that is 2 min 5 s. The regexes allow 02:05 down to
                // 02:00 because a few seconds may pass before the labels are read.
                PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime + 125, true);
                run.Click("PlayButton");
                run.Click("harborButton");
                // The map button's countdown label is named after the button plus "Timer".
                Assert.Matches("^02:0[0-5]$", MenuPlay.Text(MissionMapScene.TrialButton + "Timer"));
                run.Click(MissionMapScene.TrialButton);
                Assert.Matches("^02:0[0-5]$", MenuPlay.Text("WeaponTrialCountdownTimer"));
            });
        }

        /// <summary>The weapon trial from the map once its timer has run out (the saved unlock moment is past).</summary>
        private static GameRun LaunchTrial(float hardCurrency, string secondary = "uzi")
        {
            GameRun run = MenuPlay.Start(hardCurrency, secondary);
            // One second in the past, so the trial is open as the card is shown.
            PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime - 1, true);
            MenuPlay.OpenMission(run, MissionMapScene.TrialButton);
            Assert.Equal("WEAPON TRIAL", MenuPlay.Text("missionName"));
            Assert.False(MenuPlay.Active("NextMissionButton"));
            run.Click(MissionMapScene.StartButton);
            run.Wait(3f);
            Assert.Equal("Harbor", GameRun.ActiveScene);
            Assert.Equal(8, DailyChallengeController.GetCurrentEnergy());  // a trial costs no energy
            Assert.True(WeaponTrialMissionTimer.TimeUntilNextMission > 0);  // and starts the timer again
            Assert.True(MenuPlay.Active("WeaponTrialBriefing"));
            return run;
        }

        [Fact]
        public void TheWeaponTrialDrawsAWeaponARerollCostsOneHardCurrencyAndPlayStartsWithIt()
        {
            Isolated.Run(() =>
            {
                // Two hard currency pays for two rerolls, which leaves the third to be refused.
                GameRun run = LaunchTrial(2f);
                string first = TrialWeapon();
                Assert.Contains(first, System.Array.ConvertAll(MissionMapScene.TrialWeapons, NameOf));

                // Paid at the click; a second click while the reroll runs is ignored.
                run.Click("TrialRerollButton");
                // Charged at the click, 2 to 1, while the label still shows the first weapon until
                // halfway through the animation.
                Assert.Equal(1f, UserPreferences.HardCurrency);
                Assert.Equal(first, TrialWeapon());
                // Second click during the animation; after the wait the balance is still 1, so it
                // was ignored and not charged.
                run.Click("TrialRerollButton");
                run.Wait(MissionMapScene.RerollLength + 0.1f);
                string second = TrialWeapon();
                Assert.NotEqual(first, second);
                Assert.Equal(1f, UserPreferences.HardCurrency);
                // The second paid reroll takes the balance from 1 to 0 and must again change the
                // weapon.
                Reroll(run);
                Assert.NotEqual(second, TrialWeapon());
                Assert.Equal(0f, UserPreferences.HardCurrency);

                // None left: the reroll is refused (the purchase offer instead), the weapon kept.
                string kept = TrialWeapon();
                // With 0 left, this reroll is refused and a purchase popup is shown instead.
                Reroll(run);
                Assert.Equal(kept, TrialWeapon());
                Assert.True(MissionPlay.Popup<PurchasePopup>() != null);
                Assert.Equal(0f, UserPreferences.HardCurrency);

                // PLAY starts the mission with the kept weapon; the two-second wait lets the HUD
                // come up.
                run.Click("TrialPlayButton");
                run.Wait(2f);
                Assert.Equal(kept, EquipmentManager.TrialWeapon.LocalizedName);
                Assert.False(MenuPlay.Active("WeaponTrialBriefing"));

                // The HUD comes with PLAY: its top slot shows the trial weapon alone.
                List<string> icons = new List<string>();
                // Collects the names of active icons under TopSlotIcons; only the trial weapon's
                // icon may be among them.
                foreach (Transform icon in Program.FindActive("TopSlotIcons").transform)
                    if (icon.gameObject.activeSelf) icons.Add(icon.name);
                Assert.Equal(new[] { EquipmentManager.TrialWeapon.itemKey }, icons);
            });
        }

        [Fact]
        public void ARerollWithASingleStrongerWeaponKeepsItAndTheGameGoesOn()
        {
            Isolated.Run(() =>
            {
                // With the m60 equipped only the f2000 is stronger, so the pool holds that one weapon.
                GameRun run = LaunchTrial(1f, "m60");
                Assert.Equal(NameOf("f2000"), TrialWeapon());
                // Runs the reroll on a worker task with a 60 s bound, so a reroll that never
                // returns fails with the message below instead of blocking the test run.
                bool done = System.Threading.Tasks.Task.Run(() => Reroll(run)).Wait(System.TimeSpan.FromSeconds(60));
                Assert.True(done, "the reroll never finished");
                Assert.Equal(NameOf("f2000"), TrialWeapon());
                // The reroll was paid, 1 to 0, even though the single-weapon pool returned the
                // same f2000.
                Assert.Equal(0f, UserPreferences.HardCurrency);
            });
        }

        [Fact]
        public void PlayRefusedWhileTheTrialTimerRunsLaunchesOnceItHasRunOut()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start(0f, "uzi");
                // Unlock moment 60 s ahead: the start is refused and the game stays in MainMenu.
                PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime + 60, true);
                MenuPlay.OpenMission(run, MissionMapScene.TrialButton);
                run.Click(MissionMapScene.StartButton);
                run.Wait(3f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);

                // Backdated past the unlock moment, the same start button now loads Harbor without
                // reopening the card.
                PersistentData.SetLong(WeaponTrialMissionTimer.LOCAL_TIMESTAMP_KEY, DailyChallengeController.localTime - 1, true);
                run.Click(MissionMapScene.StartButton);
                run.Wait(3f);
                Assert.Equal("Harbor", GameRun.ActiveScene);
            });
        }

        [Fact]
        public void AWonTrialAsksForTheOfferOfItsWeapon()
        {
            Isolated.Run(() =>
            {
                GameRun run = LaunchTrial(0f);
                UserPreferences.XpCount = 12;   // no rank-up popups before the offer
                run.Click("TrialPlayButton");
                run.Wait(2f);
                // Kills five enemies so the trial ends as won; the fifteen-second wait covers the
                // end of the mission and the summary.
                MissionEndTests.KillEnemies(run, 5, false);
                run.Wait(15f);
                Assert.NotNull(MissionPlay.Popup<MissionSuccessPopup>());
                // Loaded and shown after the summary (queued behind the success popup).
                SpecialOfferPopup offer = MissionPlay.Popup<SpecialOfferPopup>();
                Assert.True(offer != null && offer.gameObject.activeInHierarchy);
            });
        }

        [Fact]
        public void TheDrawFollowsTheWeightsAndNeverRepeatsTheLastWeapon()
        {
            Isolated.Run(() =>
            {
                // A copy taken before the static array is changed, so finally can restore it even
                // when an assert throws.
                int[] weights = (int[])MissionMapScene.TrialWeights.Clone();
                try
                {
                    // m60 (second in the list) weighs nothing: it is never drawn.
                    MissionMapScene.TrialWeights[0] = 1;
                    MissionMapScene.TrialWeights[1] = 0;
                    MissionMapScene.TrialWeights[2] = 3;
                    MissionMapScene.TrialWeights[3] = 3;
                    // Forty hard currency pays for exactly the forty rerolls below; the final 0
                    // shows that each reroll charged one.
                    GameRun run = LaunchTrial(40f);
                    Dictionary<string, int> drawn = new Dictionary<string, int>();
                    string last = TrialWeapon();
                    for (int i = 0; i < 40; i++)
                    {
                        Reroll(run);
                        string w = TrialWeapon();
                        // Every draw must differ from the one before it.
                        Assert.NotEqual(last, w);
                        drawn[w] = drawn.TryGetValue(w, out int n) ? n + 1 : 1;
                        last = w;
                    }
                    // With weights 1, 0, 3 and 3 (total 7), m60 has no chance of being drawn. Both
                    // mk11 and f2000 must still appear in forty draws.
                    Assert.False(drawn.ContainsKey(NameOf("m60")));
                    Assert.True(drawn.ContainsKey(NameOf("mk11")) && drawn.ContainsKey(NameOf("f2000")));
                    Assert.Equal(0f, UserPreferences.HardCurrency);
                }
                finally
                {
                    // CopyTo writes the saved values back into the same array instance, so any
                    // other holder of that array sees them too.
                    weights.CopyTo(MissionMapScene.TrialWeights, 0);
                }
            });
        }
    }
}
