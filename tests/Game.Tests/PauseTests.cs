using System.Collections.Generic;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Into a mission the way the game gets there, for the pause, mission-end and item tests.</summary>
    internal static class MissionPlay
    {
        /// <summary>
        /// A first start (it lands in the tutorial mission) with the tutorial passed, a second start
        /// (the main menu), then the world's primary mission launched as the mission map launches
        /// it and started as its briefing's OK starts it. profile runs on the saved profile before
        /// the launch.
        /// </summary>
        public static GameRun Start(int world = 0, int index = 0, System.Action profile = null)
        {
            GameRun first = GameRun.Start();
            first.Wait(30f);
            MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
            first.Quit();
            GameRun run = GameRun.Start(first.DataDir);
            run.Wait(30f);
            Assert.Equal("MainMenu", GameRun.ActiveScene);
            if (profile != null) profile();
            Launch(run, Scenes.Data.worlds.missionSets[world].missions[index]);
            return run;
        }

        public static ChallengeMissionSet Metro { get { return Scenes.Data.worlds.missionSets[1]; } }

        /// <summary>The data objects of the current start (each start makes its own).</summary>
        public static ChallengeMissionSet Harbor { get { return Scenes.Data.worlds.missionSets[0]; } }
        public static ChallengeMission Current { get { return MonoSingleton<ChallengeBalance>.instance.currentMission; } }

        /// <summary>What ChallengeMissionSlot does on launch: the challenge loaded, the score reset, the scene loaded; then the briefing's OK.</summary>
        public static void Launch(GameRun run, ChallengeMission mission)
        {
            MonoSingleton<ChallengeBalance>.instance.LoadChallenge(mission, mission.missionSet);
            ScoreManager.Instance?.Reset();
            UserPreferences.SelectedCheckpointName = mission.CheckpointName;
            UserPreferences.ChallengeMissionLevelName = mission.SceneName;
            SceneLoader.Instance.LoadScene(mission.SceneName);
            run.Wait(2f);
            Assert.Equal(mission.SceneName, GameRun.ActiveScene);
            run.Click("BriefingOkButton");
            run.Wait(0.5f);
        }

        /// <summary>The enemies of the running waves that are still alive.</summary>
        public static List<Enemy> LivingEnemies()
        {
            List<Enemy> list = new List<Enemy>();
            foreach (Enemy e in Object.FindObjectsOfType<Enemy>())
                if (e.alive && e.wave() != null && e.gameObject.activeInHierarchy) list.Add(e);
            return list;
        }

        public static T Popup<T>() where T : AbstractPopup
        {
            AbstractPopup p;
            return PopupLoader.Instance.CurrentPopups.TryGetValue(typeof(T).ToString(), out p) && p != null ? (T)p : null;
        }
    }

    /// <summary>Pause, resume, restart and exit to the menu from a running mission.</summary>
    public class PauseTests
    {
        [Fact]
        public void PauseHoldsTheMissionResumeRestartAndExitLeaveIt()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start();
                run.Wait(3f);
                List<Enemy> enemies = MissionPlay.LivingEnemies();
                Assert.NotEmpty(enemies);

                run.Click("PauseButton");
                PlayerManager pm = PlayerManager.instance;
                Assert.True(pm.paused);
                Assert.True(TimeScaleController.GamePaused);
                Assert.Equal(1f, Time.timeScale);  // by TimeScaleController's design the clock runs on
                Assert.All(MissionPlay.LivingEnemies(), e => Assert.True(e.IsPaused));
                GamePausedPopup popup = MissionPlay.Popup<GamePausedPopup>();
                Assert.True(popup.gameObject.activeInHierarchy);
                Assert.Equal(MissionPlay.Harbor.missions[0].LocalizedName, popup.contentTitle.text);
                Assert.False(Program.FindActive("PauseButton") != null);  // the HUD is hidden

                // Paused, the enemies stay where they are.
                Vector3[] at = enemies.ConvertAll(e => e.transform.position).ToArray();
                run.Wait(2f);
                for (int i = 0; i < enemies.Count; i++) Assert.Equal(at[i], enemies[i].transform.position);

                run.Click("ResumeButton");
                Assert.False(pm.paused);
                Assert.False(TimeScaleController.GamePaused);
                Assert.False(popup.gameObject.activeSelf);
                Assert.All(MissionPlay.LivingEnemies(), e => Assert.False(e.IsPaused));
                Assert.NotNull(Program.FindActive("PauseButton"));

                // Restart: the mission's scene is loaded again, with a new manager and no popup.
                run.Wait(0.2f);
                run.Click("PauseButton");
                run.Click("RestartButton");
                run.Wait(2f);
                Assert.Equal("Harbor", GameRun.ActiveScene);
                Assert.NotSame(pm, PlayerManager.instance);
                Assert.Null(MissionPlay.Popup<GamePausedPopup>());
                Assert.False(TimeScaleController.GamePaused);
                Assert.Same(MissionPlay.Harbor.missions[0], MonoSingleton<ChallengeBalance>.instance.currentMission);

                // Exit: back to the menu, the mission abandoned.
                run.Click("BriefingOkButton");
                run.Wait(1f);
                run.Click("PauseButton");
                run.Click("ExitButton");
                run.Wait(3f);
                Assert.Equal("MainMenu", GameRun.ActiveScene);
                Assert.Null(MissionPlay.Popup<GamePausedPopup>());
                Assert.Equal(MissionPlay.Harbor.missionViewName, MonoSingleton<UIMap>.instance.CurrentView);
            });
        }

        [Fact]
        public void LeavingTheAppMidMissionBringsUpThePauseMenuButNotBeforeTheMissionStarts()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start();
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(false));
                run.Wait(0.1f);
                Assert.True(PlayerManager.instance.paused);
                Assert.True(MissionPlay.Popup<GamePausedPopup>().gameObject.activeInHierarchy);

                // Restarted, the briefing waits: leaving the app now opens no pause menu.
                run.Click("RestartButton");
                run.Wait(2f);
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(true));
                Frames.OnMainThread(() => EngineLoop.SetApplicationPaused(false));
                run.Wait(0.1f);
                Assert.False(PlayerManager.instance.paused);
                Assert.Null(MissionPlay.Popup<GamePausedPopup>());
                run.Click("BriefingOkButton");
                Assert.NotNull(Program.FindActive("PauseButton"));
            });
        }

        [Fact]
        public void WhileTheHudIsLockedThePauseButtonIsIgnoredAndTheEndedMissionCannotBePaused()
        {
            Isolated.Run(() =>
            {
                GameRun run = MissionPlay.Start();
                Evt.Dispatch("LockGameHUD");
                run.Click("PauseButton");
                Assert.False(PlayerManager.instance.paused);
                Assert.Null(MissionPlay.Popup<GamePausedPopup>());

                Evt.Dispatch("UnlockGameHUD");
                run.Click("PauseButton");
                Assert.True(PlayerManager.instance.paused);
                run.Click("ResumeButton");
                Assert.False(PlayerManager.instance.paused);

                // Once the mission has ended (here lost), the pause menu no longer opens.
                PlayerManager.instance.PlayerMissionFailed();
                PlayerManager.instance.ShowPause();
                Assert.False(PlayerManager.instance.paused);
            });
        }
    }
}
