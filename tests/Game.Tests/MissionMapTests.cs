/*
 * MenuPlay reaches the main menu the way a player does after the tutorial: a first start into the
 * tutorial mission, a forced pass, the given weapons owned and equipped, energy refilled to its
 * maximum of 8, and then the menu scene. The tests then click through PlayButton, the harbor map
 * and a mission card into the briefing. They check the card's texts, stars, energy icons and lock
 * state, and what the start button leads to: the weak-weapon warning, the sniper-required panel,
 * the not-enough-energy popup or the mission scene. Energy is read before and after each launch,
 * so a primary mission's cost of 2 can be seen.
 */
using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Into the main menu the way a player who finished the tutorial gets there.</summary>
    internal static class MenuPlay
    {
        /// <summary>
        /// A first start (it lands in the tutorial mission, started from its briefing), the tutorial passed with what its end
        /// saves (the sniper rifle in the primary slot), the given secondary weapon bought and
        /// equipped, full energy and the given hard currency; then the menu is loaded.
        /// </summary>
        public static GameRun Start(float hardCurrency = 0f, string secondary = "uzi")
        {
            GameRun run = GameRun.Start();
            // Thirty seconds give the first start time to load the tutorial mission.
            run.Wait(30f);
            // The briefing may not be showing yet, so it is clicked only when active.
            if (Program.FindActive("BriefingOkButton") != null) run.Click("BriefingOkButton");
            MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
            PersistentData.SetInt("ssg08", 1, true);
            // The sniper rifle goes into the slot the code names "pistol", and the secondary into
            // "weapon".
            PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
            PersistentData.SetInt(secondary, 1, true);
            PersistentDataAccessors.EquipItemToSlot("weapon", secondary);
            // Refilling gives the 8 energy that the tests count down from.
            DailyChallengeController.RefillEnergyToMax();
            UserPreferences.HardCurrency = hardCurrency;
            // The menu is loaded on the main screen, named by the enum value's string.
            SceneLoader.Instance.LoadMainMenu(UIMapScreens.mainScreen.ToString());
            run.Wait(2f);
            Assert.Equal("MainMenu", GameRun.ActiveScene);
            return run;
        }

        /// <summary>
        /// The first mission set of the worlds data, the harbor, which is shipped.
        /// </summary>
        public static ChallengeMissionSet Harbor { get { return Scenes.Data.worlds.missionSets[0]; } }

        /// <summary>The text of the named active label.</summary>
        public static string Text(string name)
        {
            GameObject go = Program.FindActive(name);
            // Fails with the label's name if it is not active, instead of a null reference on the
            // next line.
            Assert.True(go != null, "no active label " + name);
            return go.GetComponent<UILabel>().text;
        }

        public static bool Active(string name) { return Program.FindActive(name) != null; }

        /// <summary>The world's map, then the mission's card in the briefing.</summary>
        public static void OpenMission(GameRun run, string button)
        {
            // The three clicks go in this order: the world list, the harbor's map, then the
            // mission card whose briefing opens.
            run.Click("PlayButton");
            run.Click("harborButton");
            run.Click(button);
        }
    }

    /// <summary>The mission map, the briefing card, the energy and weapon checks, the launch.</summary>
    public class MissionMapTests
    {
        [Fact]
        public void PlayWithAWeakWeaponWarnsThenLaunchesTheMissionForItsEnergy()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                MenuPlay.OpenMission(run, "harbor_primary0");
                Assert.Equal(MissionMapScene.BriefingNode, MonoSingleton<UIMap>.instance.CurrentView);
                Assert.Equal("MISSION 1", MenuPlay.Text("missionName"));
                // The card's recommended power. The warning popup repeats it.
                Assert.Equal("150", MenuPlay.Text("missionRecommendedPower"));
                Assert.True(MenuPlay.Active(MissionMapScene.StartButton));
                Assert.False(MenuPlay.Active(MissionMapScene.LockedButton));

                // Best usable weapon 120 (the sniper rifle counts only with two of them): too weak for 150.
                run.Click(MissionMapScene.StartButton);
                run.Wait(0.5f);
                MissionWarningPopup warning = MissionPlay.Popup<MissionWarningPopup>();
                Assert.True(warning != null && warning.gameObject.activeInHierarchy);
                Assert.Equal("150", warning.upgradePanelTotalPowerRequired.text);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                // Showing the warning spends no energy; the count is still the refilled 8.
                Assert.Equal(8, DailyChallengeController.GetCurrentEnergy());

                run.Click("WarningPlayButton");
                run.Wait(3f);
                Assert.Equal("Harbor", GameRun.ActiveScene);
                Assert.Same(MenuPlay.Harbor.missions[0], MonoSingleton<ChallengeBalance>.instance.currentMission);
                Assert.Equal("cp0", UserPreferences.SelectedCheckpointName);
                // Playing through the warning costs the primary mission's 2 energy, from 8 down to
                // 6.
                Assert.Equal(6, DailyChallengeController.GetCurrentEnergy());
            });
        }

        [Fact]
        public void TheWarningsPlayForAMissionNotDownloadedAsksForTheDownloadAndSpendsNoEnergy()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                // The metro world is not shipped and not cached.
                ChallengeMissionSet metro = Scenes.Data.worlds.missionSets[1];
                MissionWarningPopup warning = null;
                // The popup arrives through a callback. The half-second wait below lets it be
                // assigned before the fields are set.
                Frames.OnMainThread(() => PopupLoader.Instance.GetPopup<MissionWarningPopup>(p => warning = p));
                run.Wait(0.5f);
                Frames.OnMainThread(() =>
                {
                    warning.mission = metro.missions[0];
                    warning.set = metro;
                    // Mission and set are assigned before PlayMission, on the main thread.
                    warning.PlayMission();
                });
                run.Wait(2f);
                Assert.Equal("DOWNLOAD MISSION", MenuPlay.Text("title"));
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                // Asking for the download spends no energy and leaves the menu scene in place.
                Assert.Equal(8, DailyChallengeController.GetCurrentEnergy());
            });
        }

        [Theory]
        [InlineData("harbor_primary2", 1, 0, true)]
        [InlineData("harbor_primary2", 2, 0, false)]
        [InlineData("harbor_boss", 3, 0, true)]
        [InlineData("harbor_boss", 3, 1, false)]
        public void ACardIsLockedUntilTheMissionBeforeItIsDone(string button, int primaryDone, int specOpsDone, bool locked)
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                // The counts of primary and spec-ops missions done decide the locks. Primary 2
                // opens after two primaries are done. The boss stays locked with three primaries
                // done until one spec op is done too.
                MenuPlay.Harbor.CurrentPrimary = primaryDone;
                MenuPlay.Harbor.CurrentSpecops = specOpsDone;
                MenuPlay.OpenMission(run, button);
                Assert.Equal(locked, MenuPlay.Active(MissionMapScene.LockedButton));
                Assert.Equal(!locked, MenuPlay.Active(MissionMapScene.StartButton));
            });
        }

        /// <summary>The locked boss's story popup closes on a tap once its controller reaches Hidden.</summary>
        [Fact]
        public void TheLockedBossStoryPopupClosesOnItsTap()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                MenuPlay.OpenMission(run, "harbor_boss");
                run.Click(MissionMapScene.LockedButton);
                run.Wait(0.5f);
                // The locked button opens the boss's story popup instead of a briefing.
                Assert.Equal("BOSS LOCKED", MenuPlay.Text("StoryTitle"));
                run.Click("StoryTapToClose");
                run.Wait(1f);
                Assert.False(MenuPlay.Active("StoryTitle"));
            });
        }

        [Fact]
        public void ASniperMissionWithNoSniperRifleInEitherSlotAsksForOne()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                PersistentData.SetInt("ak-47", 1, true);
                // The assault rifle replaces the sniper rifle in the primary slot.
                PersistentDataAccessors.EquipItemToSlot("pistol", "ak-47");
                // With no sniper rifle owned either, the card cannot be played.
                PersistentData.SetInt("ssg08", 0, true);   // none owned either
                MenuPlay.OpenMission(run, "harbor_sniper0");
                run.Click(MissionMapScene.StartButton);
                run.Wait(0.5f);
                Assert.True(MenuPlay.Active("SniperRequiredPanel"));
                // The panel names the rifle to get, and the scene stays on the menu.
                Assert.Equal("MK11", MenuPlay.Text("sniperRequiredWeaponName"));
                Assert.Equal("MainMenu", GameRun.ActiveScene);
            });
        }

        [Fact]
        public void TheCardShowsStarsAndEnergyAndTheArrowsWalkTheMissions()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                ChallengeMission first = MenuPlay.Harbor.missions[0];
                // One primary done marks the first mission finished, so it pays as a replay.
                MenuPlay.Harbor.CurrentPrimary = 1;
                first.HasStarComplete = true;
                first.HasStarHealth = true;
                MenuPlay.OpenMission(run, "harbor_primary0");
                // Complete and health stars set give two lit stars; the headshot star, unset,
                // stays dark.
                Assert.True(MenuPlay.Active("Star1") && MenuPlay.Active("Star2"));
                Assert.False(MenuPlay.Active("Star3"));
                Assert.False(MenuPlay.Active("Energy1"));  // two energy points: the last two icons
                Assert.True(MenuPlay.Active("Energy2") && MenuPlay.Active("Energy3"));
                Assert.Equal("10", MenuPlay.Text("RewardCounter"));  // a replay pays a tenth of 100
                Assert.False(MenuPlay.Active("PreviousMissionButton"));

                run.Click("NextMissionButton");
                Assert.Equal("MISSION 2", MenuPlay.Text("missionName"));
                // Not yet won, the second mission shows its full pay: 150 plus two stars of 100 is
                // 350.
                Assert.Equal("350", MenuPlay.Text("RewardCounter"));  // 150 and two stars of 100 to win
                Assert.False(MenuPlay.Active("Star1"));
                run.Click("NextMissionButton");
                // The third card is the last one reachable: it has no next arrow and is locked.
                Assert.False(MenuPlay.Active("NextMissionButton"));
                Assert.True(MenuPlay.Active(MissionMapScene.LockedButton));
                run.Click("PreviousMissionButton");
                // Two steps back return to the first card.
                run.Click("PreviousMissionButton");
                Assert.Equal("MISSION 1", MenuPlay.Text("missionName"));
            });
        }

        [Fact]
        public void LeavingTheMissionComesBackToTheMapOfItsWorld()
        {
            Isolated.Run(() =>
            {
                // The f2000 secondary is strong enough that no weak-weapon warning interrupts the
                // launch.
                GameRun run = MenuPlay.Start(0f, "f2000");
                MenuPlay.OpenMission(run, "harbor_primary0");
                run.Click(MissionMapScene.StartButton);
                run.Wait(3f);
                Assert.Equal("Harbor", GameRun.ActiveScene);

                run.Click("BriefingOkButton");
                run.Click("PauseButton");
                // Leaving from the pause menu returns to the main menu on this world's mission
                // map.
                run.Click("ExitButton");   // SwitchSceneMapButton.SwitchScene to the current world
                run.Wait(3f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Equal(MenuPlay.Harbor.missionViewName, MonoSingleton<UIMap>.instance.CurrentView);
                Assert.True(MenuPlay.Active("harbor_primary0"));
                // The launch cost of 2 shows on the map as 6 of 8.
                Assert.Equal("6 / 8", MenuPlay.Text("EnergyLabel"));
            });
        }

        [Theory]
        [InlineData(8, "harbor_primary0", "Harbor", 6)]
        [InlineData(3, "harbor_specop0", "Harbor", 0)]
        [InlineData(1, "harbor_primary0", "MainMenu", 1)]
        [InlineData(2, "harbor_specop0", "MainMenu", 2)]
        public void AStrongWeaponLaunchesAtOnceWhenTheEnergyCoversTheMission(int energy, string button, string scene, int energyLeft)
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start(0f, "f2000");
                // After the refill to 8, using 8 − energy leaves exactly the given energy. For
                // example, 8 − 3 = 5 used leaves 3.
                DailyChallengeController.UseEnergy(8 - energy);
                MenuPlay.OpenMission(run, button);
                run.Click(MissionMapScene.StartButton);
                run.Wait(3f);

                Assert.Null(MissionPlay.Popup<MissionWarningPopup>());
                Assert.Equal(scene, GameRun.ActiveScene);
                // Energy 8 launches a primary and keeps 6; energy 3 launches a spec op and keeps
                // 0. With 1 for a primary or 2 for a spec op, nothing is spent and the scene stays
                // on the menu.
                Assert.Equal(energyLeft, DailyChallengeController.GetCurrentEnergy());
                NotEnoughEnergyPopup popup = MissionPlay.Popup<NotEnoughEnergyPopup>();
                if (scene == "MainMenu")
                {
                    // Too little energy: the not-enough popup instead of the launch.
                    Assert.True(popup != null && popup.notEnoughTitle.activeSelf && !popup.buyEnergyTitle.activeSelf);
                    run.Click("EnergyPopupBackButton");
                    run.Wait(1f);
                    // The back button fades the popup's panel to alpha 0.
                    Assert.Equal(0f, popup.GetComponent<UIPanel>().alpha);
                }
                else
                {
                    Assert.Null(popup);
                }
            });
        }

        /// <summary>
        /// The warning popup's play button blinks before it launches: a blink killed midway and
        /// played again still ends, so the mission starts.
        /// </summary>
        [Fact]
        public void APlayBlinkKilledMidwayAndPlayedAgainStillLaunchesTheMission()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                MenuPlay.OpenMission(run, "harbor_primary0");
                run.Click(MissionMapScene.StartButton);
                run.Wait(0.5f);
                run.Click("WarningPlayButton");
                // The blink is the UIAnimation on the same button that was just clicked.
                Galnovia.AnimEngine.UIAnimation blink = Program.FindActive("WarningPlayButton").GetComponent<Galnovia.AnimEngine.UIAnimation>();
                blink.Kill();
                // Killed and played again at once, the blink still runs to its end and triggers
                // the launch.
                blink.Play();
                run.Wait(3f);
                Assert.Equal("Harbor", GameRun.ActiveScene);
            });
        }

        /// <summary>
        /// The popups animate by UIClipAnimation: a clip asked to loop four times plays four times
        /// back to back before it finishes, and as many times when played again.
        /// </summary>
        [Fact]
        public void AClipAnimationAskedForFourLoopsPlaysFourEachTime()
        {
            Isolated.Run(() =>
            {
                MenuPlay.Start();
                AnimationClip clip = new AnimationClip { name = "pulse" };
                // A flat curve half a second long: the scale does not change, but the clip's
                // length sets the timing of each loop.
                clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 1f, 0.5f, 1f));
                UIClipAnimation anim = new GameObject("LoopingPopup").AddComponent<UIClipAnimation>();
                int finished = 0;
                anim.OnFinished = () => finished++;
                // The last argument asks for four loops: 4 × 0.5 = 2 seconds per play.
                anim.SetAnimationParams(clip, null, 0f, 1f, false, 4);
                for (int play = 1; play <= 2; play++)
                {
                    anim.Play();
                    Frames.Run(1.8f);
                    // At 1.8 seconds the fourth loop is still running, so this play has not
                    // reported its finish.
                    Assert.Equal(play - 1, finished);
                    Frames.Run(0.6f);
                    // By 2.4 seconds the four loops have ended and OnFinished has run once more.
                    // The second play counts its four loops again from the start.
                    Assert.Equal(play, finished);
                }
            });
        }
    }
}
