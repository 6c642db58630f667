using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tutorial: TutorialManager's machine on a first run, its saved step, a finished tutorial.</summary>
    public class TutorialTests
    {
        [Fact]
        public void FirstRunEntersTheTutorialAndAFinishedTutorialDoesNotComeBack()
        {
            Isolated.Run(() =>
            {
                // A profile that had chosen gyro controls, on its first tutorial run.
                string dir = GameRun.NewDataDir();
                SettingsTests.Saved(() => UserPreferences.currentControlsType = ControlsType.GYRO)(dir);
                GameRun run = GameRun.Start(dir);
                run.Wait(20f);

                Assert.Equal("Tutorial", GameRun.ActiveScene);
                Assert.Equal(TutorialManager.TutorialState.startTutorial, TutorialManager.GetCurrentState());
                // The first tutorial run forces swipe controls and starts the briefing in tutorial mode.
                Assert.Equal(ControlsType.SWIPE, UserPreferences.currentControlsType);
                Assert.True(MonoSingleton<TutorialManager>.instance.briefingTutorialMode);
                Assert.True(MonoSingleton<TutorialManager>.instance.skipDailyReward);

                // The briefing's OK, then, a while later, the tutorial's start: the first enemy comes on and the tap-to-shoot hint shows.
                run.Click("BriefingOkButton");
                run.Wait(5f);
                run.Click(TutorialScene.StartButton);
                run.Wait(0.5f);
                Assert.True(SettingsTests.Active("TapToShootHint"));
                Assert.True(PlayerManager.instance.playerWeapon.ShootingEnabled);

                // The first kill hides it; the second wave comes.
                foreach (float x in new[] { -3f, 3f })
                {
                    Enemy enemy = MissionTouch.EnemyAt(x);
                    MissionTouch.AimAt(MissionTouch.Part(enemy, "Head"));
                    MissionTouch.FireUntil(run, () => !enemy.alive);
                    run.Wait(1f);
                    Assert.False(SettingsTests.Active("TapToShootHint"));
                }
                run.Wait(1f);
                Assert.Equal(2, MissionPlay.LivingEnemies().Count);
                Assert.Equal(TutorialManager.TutorialState.startTutorial, TutorialManager.GetCurrentState());

                // The barrel's explosion ends the fight: the first mission's step is saved.
                MissionTouch.AimAt(GameObject.Find("Barrel").transform.position);
                MissionTouch.FireUntil(run, () => TutorialManager.GetCurrentState() != TutorialManager.TutorialState.startTutorial, 3f);
                Assert.True(SettingsTests.Active("BarrelExplosionFx"));
                Assert.Equal(TutorialManager.TutorialState.firstMissionFinished, TutorialManager.GetCurrentState());
                Assert.False(TutorialManager.TutorialPassed());

                // The rest of both missions, each ended by NEXT (a first tap skips the count): the second one's goes to the arsenal.
                // The first one's prize box opens over its success popup, before NEXT; nothing is left over the second briefing.
                PlayOut(run);
                run.Click("NextButton");
                run.Wait(2f);
                RewardsRun.Type("click OpenBox", "wait 2.5");
                Assert.Equal(Scenes.Data.tutorialMissions[0].gunReward.LocalizedName.ToUpper(), RewardsRun.Label("RewardName"));
                RewardsRun.Type("click CollectReward", "wait 0.5");
                Assert.False(SettingsTests.Active("OpenBox"));
                NextUntil(run, () => SettingsTests.Active("BriefingOkButton"));
                Assert.False(SettingsTests.Active("OpenBox"));
                run.Click("BriefingOkButton");
                run.Wait(3f);
                PlayOut(run);
                NextUntil(run, () => GameRun.ActiveScene == Scenes.MainMenu);
                run.Wait(5f);
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                Assert.Equal(10, UserPreferences.XpCount);  // the rank-up's reward ran

                // The arsenal's story popup closes; on the uzi, its steps (upgrade, skip, twice) lead to Play, which finishes the tutorial.
                run.Click("StoryTapToClose");
                run.Wait(1f);
                Assert.False(SettingsTests.Active("StoryTitle"));
                run.Click("CategorySMG");
                run.Wait(2f);
                for (int i = 0; i < 5; i++)
                {
                    run.Click("TutorialClicker");
                    run.Wait(2f);
                }
                Assert.True(TutorialManager.TutorialPassed());
                Assert.NotEqual("", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                Assert.DoesNotContain(run.Log, Thrown);
                run.Quit();

                GameRun next = GameRun.Start(dir);
                next.Wait(20f);
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                Assert.DoesNotContain(next.Log, Thrown);
                Assert.True(TutorialManager.TutorialPassed());
                Assert.Equal(TutorialManager.TutorialState.stateTutorialCompleted, TutorialManager.GetCurrentState());
            });
        }

        [Fact]
        public void ASavedFirstMissionStepResumesAtTheSecondMissionWithItsWeapon()
        {
            Isolated.Run(() =>
            {
                // Saved by an earlier run: the first tutorial mission finished, its step stored.
                GameRun run = GameRun.Start();
                Scenes.Data.tutorialSet.CurrentPrimary = 1;
                PersistentData.SetInt(TutorialManager.TUTORIAL_STEP, (int)TutorialManager.TutorialState.firstMissionFinished, false);
                run.Wait(20f);

                Assert.Equal("Tutorial", GameRun.ActiveScene);
                Assert.Same(Scenes.Data.tutorialMissions[1], MonoSingleton<TutorialManager>.instance.CurrentMission);
                Assert.Same(Scenes.Data.tutorialMissions[1], MonoSingleton<ChallengeBalance>.instance.currentMission);
                Assert.Equal(TutorialManager.TutorialState.firstMissionFinished, TutorialManager.GetCurrentState());
                Assert.False(TutorialManager.TutorialPassed());
                // The first mission's reward weapon is granted and equipped again on the resume.
                Assert.Equal(1, PersistentData.GetInt("ssg08", 0));
                Assert.Equal("ssg08", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                // Resumed past the first run's set-up: controls and briefing mode are left as they were.
                Assert.False(MonoSingleton<TutorialManager>.instance.briefingTutorialMode);
            });
        }

        /// <summary>Shoots the living enemies (the nearest first in the list) until MISSION COMPLETE shows.</summary>
        private static void PlayOut(GameRun run)
        {
            for (int i = 0; i < 60 && !SettingsTests.Active("MissionCompleteLabel"); i++)
            {
                if (MissionPlay.LivingEnemies().Count == 0) { run.Wait(1f); continue; }
                Enemy enemy = MissionPlay.LivingEnemies()[0];
                MissionTouch.TapAt(run, () => MissionTouch.Part(enemy, "Head"), () => !enemy.alive || SettingsTests.Active("MissionCompleteLabel"), 20);
            }
            Assert.True(SettingsTests.Active("MissionCompleteLabel"));
        }

        /// <summary>An exception thrown in the game's code (logged with its stack).</summary>
        private static bool Thrown(string log) { return log.StartsWith("System.") && log.Contains("Exception: ") && log.Contains("\n"); }

        private static void NextUntil(GameRun run, System.Func<bool> done)
        {
            for (int i = 0; i < 60 && !done(); i++)
            {
                if (SettingsTests.Active("NextButton")) run.Click("NextButton");
                run.Wait(1f);
            }
        }

        /// <summary>A first start: the briefing's OK, then the tutorial's start, and the first wave comes on.</summary>
        private static GameRun StartTheFight()
        {
            GameRun run = GameRun.Start();
            run.Wait(20f);
            run.Click("BriefingOkButton");
            run.Wait(0.5f);
            run.Click(TutorialScene.StartButton);
            run.Wait(0.5f);
            return run;
        }

        /// <summary>Shoots the first wave's two enemies in the head, then waits for the second wave.</summary>
        private static void KillTheFirstWave(GameRun run)
        {
            foreach (float x in new[] { -3f, 3f })
            {
                Enemy enemy = MissionTouch.EnemyAt(x);
                MissionTouch.AimAt(MissionTouch.Part(enemy, "Head"));
                MissionTouch.FireUntil(run, () => !enemy.alive);
                run.Wait(1f);
            }
            run.Wait(1f);
        }

        private static string MachineState() { return (string)Unity.Get(MonoSingleton<TutorialManager>.instance, "currentState"); }

        [Fact]
        public void TheSecondWaveSelectsALivingEnemyAndEachKillSelectsTheNext()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartTheFight();
                Assert.Equal("stateTapToShoot", MachineState());
                KillTheFirstWave(run);

                // The second wave's enemy on the scene: a living enemy (tagged "Enemy") is selected,
                // and killing it is the step; the swipe hint shows.
                Assert.Equal(2, MissionPlay.LivingEnemies().Count);
                Assert.Equal("stateKillOneEnemy", MachineState());
                Assert.True(SettingsTests.Active("AimingHint"));

                // Each kill goes back to the selection, which picks the next living enemy.
                Enemy next = MissionPlay.LivingEnemies()[0];
                MissionTouch.TapAt(run, () => MissionTouch.Part(next, "Head"), () => !next.alive, 20);
                run.Wait(0.5f);
                Assert.DoesNotContain(next, MissionPlay.LivingEnemies());
                Assert.NotEmpty(MissionPlay.LivingEnemies());
                Assert.Equal("stateKillOneEnemy", MachineState());
                Assert.Equal(2, (int)Unity.Get(MonoSingleton<TutorialManager>.instance, "killCounter"));

                // The barrel still ends the fight from here.
                MissionTouch.AimAt(GameObject.Find("Barrel").transform.position);
                MissionTouch.FireUntil(run, () => TutorialManager.GetCurrentState() != TutorialManager.TutorialState.startTutorial, 3f);
                Assert.Equal("waitForMissionEnd", MachineState());
                Assert.Equal(TutorialManager.TutorialState.firstMissionFinished, TutorialManager.GetCurrentState());
            });
        }

        [Fact]
        public void ABarrelShotRightAfterAKillEndsTheFightsSwipeHints()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartTheFight();
                KillTheFirstWave(run);
                Assert.Equal("stateKillOneEnemy", MachineState());

                // A kill of the second wave, and the barrel shot before the next enemy is selected.
                MissionTouch.AimAt(GameObject.Find("Barrel").transform.position);
                run.Wait(1f);
                Enemy first = MissionPlay.LivingEnemies()[0];
                EnemyHitHelpers.HitEnemyLogic(first, 100000f, first.transform.position + first.centerOffset, false);
                Assert.Equal("stateSelectEnemy", MachineState());
                MissionTouch.Press(MissionSceneBuilder.FireButton);
                MissionTouch.Release(MissionSceneBuilder.FireButton);
                run.Wait(1f / 30f);  // the shot's hit
                Assert.Equal("waitForMissionEnd", MachineState());

                // The view turned after the fight: no swipe hint comes back.
                int hints = 0;
                Evt.Register("TutorialShowAimingTutorialEvent", () => hints++);
                MissionTouch.Drag(200f, 0f);
                run.Wait(9f);
                Assert.Equal(0, hints);
            });
        }

        /// <summary>
        /// A first start through the tutorial's missions (both finished, the first one's sniper rifle
        /// given), then the menu: the tutorial is not passed yet. The arsenal opens on a category.
        /// </summary>
        private static GameRun ArsenalAfterTheTutorialMissions(float coins, string category, string ownedWeapon = null)
        {
            GameRun run = GameRun.Start();
            run.Wait(20f);
            Scenes.Data.tutorialSet.CurrentPrimary = 2;
            PersistentData.SetInt(TutorialManager.TUTORIAL_STEP, (int)TutorialManager.TutorialState.firstMissionFinished, false);
            PersistentData.SetInt("ssg08", 1, true);
            PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
            if (ownedWeapon != null)
            {
                PersistentData.SetInt(ownedWeapon, 1, true);
                PersistentDataAccessors.EquipItemToSlot("weapon", ownedWeapon);
            }
            UserPreferences.SoftCurrency = coins;
            SceneLoader.Instance.LoadMainMenu(UIMapScreens.mainScreen.ToString());
            run.Wait(3f);
            Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
            Assert.False(TutorialManager.TutorialPassed());
            run.Click("ArsenalButton");
            run.Wait(1f);
            run.Click("Category" + category);
            run.Wait(2f);
            return run;
        }

        [Fact]
        public void InTheArsenalAWeakEquippedWeaponGetsTheUpgradeStepThenTheSkipStep()
        {
            Isolated.Run(() =>
            {
                // The starting uzi (power 100) is below the third mission's recommended 200.
                GameRun run = ArsenalAfterTheTutorialMissions(5000f, "SMG");
                Assert.Equal("uzi", ArsenalUI.instance.CurrentWeapon.itemKey);
                Assert.Equal(ArsenalExtendedStates.equipped, ArsenalUI.instance._currentArsenalState);
                Assert.True(MenuTutorialStep.StepActive);

                // A tap on the highlighted step is the upgrade button's: the cheapest upgrade is bought
                // and its delivery starts; the next step points at the skip.
                run.Click("TutorialClicker");
                run.Wait(1f);
                Assert.Equal(4800f, UserPreferences.SoftCurrency);
                Assert.Equal(ArsenalExtendedStates.delivery, ArsenalUI.instance._currentArsenalState);
                Assert.True(MenuTutorialStep.StepActive);
                Assert.False(TutorialManager.TutorialPassed());
            });
        }

        [Fact]
        public void AStrongEnoughWeaponGetsThePlayStepWhichFinishesTheTutorialForGood()
        {
            Isolated.Run(() =>
            {
                GameRun run = ArsenalAfterTheTutorialMissions(0f, "HEAVY", "m60");
                Assert.Equal("m60", ArsenalUI.instance.CurrentWeapon.itemKey);
                Assert.True(MenuTutorialStep.StepActive);
                int tooltips = UserPreferences.NumberOfTooltips;

                // Tapped in the frame right after one of the manager's 0.3 s checks, whose Show of the
                // step is still pending.
                run.Click("TutorialClicker");
                run.Wait(1f);
                Assert.True(TutorialManager.TutorialPassed());
                Assert.Equal(TutorialManager.TutorialState.stateTutorialCompleted, TutorialManager.GetCurrentState());
                Assert.Equal(tooltips - 1, UserPreferences.NumberOfTooltips);
                Assert.False(MenuTutorialStep.StepActive);
                run.Quit();

                // The next start goes to the menu, and the arsenal shows no step.
                GameRun next = GameRun.Start(run.DataDir);
                next.Wait(20f);
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
                next.Click("ArsenalButton");
                next.Wait(1f);
                next.Click("CategoryHEAVY");
                next.Wait(2f);
                Assert.False(MenuTutorialStep.StepActive);
                // (With no mission viewed yet the hints wait; they do not fail.)
                Assert.DoesNotContain(next.Log, l => l.Contains("UpgradesTooltipsManager"));
            });
        }
    }
}
