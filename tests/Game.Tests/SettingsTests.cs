/*
 * Works the settings panel through real clicks on a game started up to its main menu, then
 * restarts on the same data directory to check what was saved. Other test classes call StartInMenu
 * too. It can run a "before" callback on the data directory, which Saved uses to write preferences
 * through PlayerPrefs before the game starts. It then forces the tutorial passed and waits for the
 * menu. Find and Active see only active objects, so a hidden half of an On/Off pair reads as
 * absent.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Settings: sound, music, controls, swipe sensitivity, quality, developer options.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Starts the game as host does on a profile whose tutorial is done (saved data), waits for the
        /// main menu; with open, the settings panel is opened with its button.
        /// </summary>
        internal static GameRun StartInMenu(string dataDir = null, System.Action<string> before = null, bool open = true)
        {
            // By default a new directory gives an empty profile. Passing run.DataDir restarts on
            // the data an earlier run saved.
            dataDir = dataDir ?? GameRun.NewDataDir();
            // The callback runs before GameRun.Start, so whatever it writes is what the game
            // loads.
            if (before != null) before(dataDir);
            GameRun run = GameRun.Start(dataDir);
            // The tutorial is marked passed before the 20-second wait, so the run ends in the main
            // menu, as asserted.
            MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
            run.Wait(20f);
            Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
            if (open) run.Click("SettingsButton");
            return run;
        }

        /// <summary>Saved data of an earlier run, written through PlayerPrefs before the game starts.</summary>
        internal static System.Action<string> Saved(System.Action write)
        {
            // The returned callback points GAME_DATA_DIR at the directory it is given. Then, on
            // the main thread, it resets the engine, runs write and saves PlayerPrefs, so the
            // values are stored before the game reads them.
            return dir =>
            {
                System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
                Frames.OnMainThread(() =>
                {
                    EngineLoop.Reset();
                    write();
                    PlayerPrefs.Save();
                });
            };
        }

        internal static T Find<T>(string name) where T : Component
        {
            GameObject go = Program.FindActive(name);
            // A missing object fails here with its name, not with a null reference further on.
            Assert.True(go != null, "no active object named " + name);
            return go.GetComponent<T>();
        }

        /// <summary>
        /// The On/Off button pairs are told apart by which half is active.
        /// </summary>
        internal static bool Active(string name) { return Program.FindActive(name) != null; }

        [Fact]
        public void ChangedSettingsAreSavedAndAppliedOnTheNextStart()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu();
                AudioSource music = Find<AudioSource>("MainMenu");
                Assert.Equal(1f, AudioListener.volume);
                Assert.False(music.mute);
                Assert.True(Active("SoundButtonOn") && Active("MusicButtonOn"));
                // The default swipe sensitivity shows as 20%.
                Assert.Equal("20%", Find<UILabel>("SensitivityValue").text);

                run.Click("SoundButton");
                run.Click("MusicButton");
                run.Click("SensitivityUp");
                Assert.Equal("40%", Find<UILabel>("SensitivityValue").text);
                // HighOff is the inactive high-quality button. Clicking it selects high quality,
                // so HighOn becomes active and the other two levels show Off.
                run.Click("HighOff");

                Assert.Equal(0f, AudioListener.volume);
                Assert.True(music.mute);
                // Muted music is also set to ignore the listener volume.
                Assert.True(music.ignoreListenerVolume);
                Assert.True(Active("SoundButtonOff") && Active("MusicButtonOff"));
                Assert.True(Active("HighOn") && Active("LowOff") && Active("NormalOff"));
                Assert.Equal(0.3f, UserPreferences.SwipeSensitivity, 3);
                run.Quit();

                // Next start: the menu applies the saved mutes before the panel is opened.
                AudioListener.volume = 1f;
                // The volume is forced back to 1 first, so a 0 after the start can only come from
                // the saved sound mute.
                StartInMenu(run.DataDir, open: false);
                Assert.Equal(0f, AudioListener.volume);
                Assert.True(Find<AudioSource>("MainMenu").mute);
                run.Click("SettingsButton");
                Assert.True(Active("SoundButtonOff") && Active("MusicButtonOff"));
                Assert.True(Active("HighOn"));
                Assert.Equal("80%", Find<UILabel>("SensitivityValue").text);

                // Turned back on, both are heard again.
                run.Click("SoundButton");
                run.Click("MusicButton");
                Assert.Equal(1f, AudioListener.volume);
                Assert.False(Find<AudioSource>("MainMenu").mute);
                // Turning both back on stores 0 under each mute key. The -1 default tells a stored
                // 0 apart from a missing key.
                Assert.Equal(0, ObscuredPrefs.GetInt(SoundButton.SOUND_MUTE_KEY, -1));
                Assert.Equal(0, ObscuredPrefs.GetInt(MusicButton.MUSIC_MUTE_KEY, -1));
            });
        }

        [Fact]
        public void WithoutAGyroscopeTheGyroChoiceIsDimmedAndSwipeCanBeChosenBack()
        {
            Isolated.Run(() =>
            {
                // A profile saved with gyro controls, started on a device with no gyroscope.
                GameRun run = StartInMenu(before: Saved(() => UserPreferences.currentControlsType = ControlsType.GYRO));

                // The saved gyro choice is kept even without a gyroscope; only the panel dims it.
                Assert.Equal(ControlsType.GYRO, UserPreferences.currentControlsType);
                Assert.True(Active("GyroOn") && Active("SwipeOff"));
                // An alpha of 0.2 and a disabled collider mark the gyro choice as not selectable.
                Assert.Equal(0.2f, Find<UIWidget>("GyroOn").alpha, 3);
                Assert.False(Find<BoxCollider>("GyroOn").enabled);
                // The sensitivity group stays usable, as swipe is the only working mode.
                Assert.Equal(1f, Find<UIWidget>("SensitivityGroup").alpha);
                Assert.True(Find<BoxCollider>("SensitivityUp").enabled);

                run.Click("SwipeOff");
                Assert.Equal(ControlsType.SWIPE, UserPreferences.currentControlsType);
                Assert.True(Active("SwipeOn") && Active("GyroOff"));
                Assert.False(Find<BoxCollider>("GyroOff").enabled);
                // NGUI sends no click through a disabled collider: gyro stays unchosen.
                bool clicked = true;
                Frames.OnMainThread(() => clicked = Program.Click("GyroOff"));
                Assert.False(clicked);
                Assert.Equal(ControlsType.SWIPE, UserPreferences.currentControlsType);
                run.Quit();

                // A restart with the panel open confirms that swipe was saved.
                StartInMenu(run.DataDir);
                Assert.Equal(ControlsType.SWIPE, UserPreferences.currentControlsType);
                Assert.True(Active("SwipeOn"));
            });
        }

        [Theory]
        [InlineData(ControlsType.GYRO, true)]
        [InlineData(ControlsType.SWIPE, false)]
        public void InAMissionTheGyroscopeNoticeShowsOnlyWithGyroControls(ControlsType controls, bool shown)
        {
            Isolated.Run(() =>
            {
                // The controls are set by a callback handed to MissionPlay.Start, so the mission
                // starts with that type.
                MissionPlay.Start(0, 0, () => UserPreferences.currentControlsType = controls);
                Assert.Equal(shown, Active("GyroscopeEnabled"));
                if (shown) Assert.Equal("GYROSCOPE", Find<UILabel>("GyroscopeEnabledLabel").text);
            });
        }

        /// <summary>
        /// The range 0.1 to 0.35 maps to 0%–100%. Traced: 0.15 up one step gives 0.2, shown as (0.2
        /// − 0.1) / 0.25 = 40%. For 0.5, a step down still lands on 0.35, the top of the range.
        /// </summary>
        [Theory]
        [InlineData(0.15f, "SensitivityUp", 0.2f, "40%")]
        [InlineData(0.35f, "SensitivityUp", 0.35f, "100%")]   // clamped at the top
        [InlineData(0.1f, "SensitivityDown", 0.1f, "0%")]     // clamped at the bottom
        [InlineData(0.5f, "SensitivityDown", 0.35f, "100%")]  // an old value above the range comes down to it
        public void SwipeSensitivityStepsStayWithinTheRange(float saved, string button, float expected, string shown)
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu(before: Saved(() => UserPreferences.SwipeSensitivity = saved));
                run.Click(button);
                Assert.Equal(expected, UserPreferences.SwipeSensitivity, 3);
                Assert.Equal(shown, Find<UILabel>("SensitivityValue").text);
            });
        }

        /// <summary>
        /// Levels 0, 1 and 3 map to their enum values, and 7, which is no level, gives HIGH. The
        /// engine's quality level must then equal the enum's number.
        /// </summary>
        [Theory]
        [InlineData(0, QualityController.QualityLevel.LOW)]
        [InlineData(1, QualityController.QualityLevel.NORMAL)]
        [InlineData(3, QualityController.QualityLevel.pc)]
        [InlineData(7, QualityController.QualityLevel.HIGH)]   // not a level: the default
        public void SavedQualityIsAppliedAtStart(int saved, QualityController.QualityLevel expected)
        {
            Isolated.Run(() =>
            {
                StartInMenu(before: Saved(() => UserPreferences.QualitySetting = saved), open: false);
                Assert.Equal(expected, QualityController.GetQuality());
                Assert.Equal((int)expected, QualitySettings.GetQualityLevel());
            });
        }

        [Fact]
        public void CreditsComboUnlocksDeveloperOptionsAndAWrongTapStartsOver()
        {
            Isolated.Run(() =>
            {
                GameRun run = StartInMenu();
                string[] combo = { "CreditGalnovia", "CreditGalnovia", "CreditDive", "CreditDive", "CreditFactory", "CreditFactory", "CreditGalnovia" };

                // A wrong tap in the middle starts the sequence over.
                for (int i = 0; i < 4; i++) run.Click(combo[i]);
                // A CreditGalnovia where CreditDive is due. It does not count as a new first tap:
                // if it did, the six taps after it would complete the combo, yet nothing unlocks.
                run.Click("CreditGalnovia");
                for (int i = 1; i < combo.Length; i++) run.Click(combo[i]);
                Assert.False(DeveloperOptions.DevelopersOptionsUnlocked);

                // After another wrong tap, the full seven taps unlock developer options, and the
                // unlock is checked again after a restart.
                run.Click("CreditFactory");
                foreach (string c in combo) run.Click(c);
                Assert.True(DeveloperOptions.DevelopersOptionsUnlocked);
                run.Quit();

                StartInMenu(run.DataDir);
                Assert.True(DeveloperOptions.DevelopersOptionsUnlocked);
                // The combo again locks them.
                foreach (string c in combo) run.Click(c);
                Assert.False(DeveloperOptions.DevelopersOptionsUnlocked);
            });
        }
    }
}
