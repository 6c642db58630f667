using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 27, tutorial: TutorialManager's machine on a first run, its saved step, a finished tutorial.</summary>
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

                // The briefing's OK, then the tutorial's start: the first enemy comes on and the tap-to-shoot hint shows.
                run.Click("BriefingOkButton");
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

                // Finished (the arsenal's last step does this): saved as passed, and the next start is the menu.
                MonoSingleton<TutorialManager>.instance.FinishTutorial();
                Assert.True(TutorialManager.TutorialPassed());
                run.Quit();

                GameRun.Start(dir).Wait(20f);
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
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
    }
}
