using System;
using System.Collections.Generic;
using GameHost;
using Xunit;

namespace Game.Tests
{
    /// <summary>Localization: the shipped translations, the language choice, labels that follow it.</summary>
    public class LocalizationTests
    {
        static string Text(string label) { return SettingsTests.Find<UILabel>(label).text; }

        [Fact]
        public void LanguageButtonsSwitchTheLabelsAndAMissingKeyShowsTheKey()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu();
                Assert.Equal("English", Localization.language);
                Assert.Equal("SETTINGS", Text("SettingsTitle"));
                Assert.Equal("SOUND", Text("SoundButtonLabel"));

                run.Click("LanguagePolish");
                Assert.Equal("Polish", Localization.language);
                Assert.Equal("USTAWIENIA", Text("SettingsTitle"));
                Assert.Equal("DŹWIĘK", Text("SoundButtonLabel"));
                Assert.Equal("USTAWIENIA", Text("SettingsButtonLabel"));

                run.Click("LanguageFrench");
                Assert.Equal("PARAMÈTRES", Text("SettingsTitle"));
                Assert.Equal("Ton énergie est pleine. À toi de jouer !", Localization.Get("PushEnergy"));

                // A key the data does not hold is shown as it is.
                SettingsTests.Find<UUIExtendedLocalize>("SettingsTitle").SetKey("noSuchKey");
                Assert.Equal("noSuchKey", Text("SettingsTitle"));
                Assert.Equal("noSuchKey", Localization.Get("noSuchKey"));

                run.Click("LanguageEnglish");
                Assert.Equal("SOUND", Text("SoundButtonLabel"));
            });
        }

        [Theory]
        [InlineData("Polish", "Polish", "USTAWIENIA")]
        [InlineData("French", "French", "PARAMÈTRES")]
        [InlineData("Spanish", "Spanish", "AJUSTES")]
        [InlineData("Russian", "Russian", "НАСТРОЙКИ")]
        [InlineData("German", "English", "SETTINGS")]   // not one of the game's languages
        public void TheSystemLanguagePicksTheLanguageAtStart(string system, string language, string title)
        {
            Isolated.Run(() =>
            {
                try
                {
                    Environment.SetEnvironmentVariable("GAME_LANGUAGE", system);
                    SettingsTests.StartInMenu();
                    Assert.Equal(language, Localization.language);
                    Assert.Equal(title, Text("SettingsTitle"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
                }
            });
        }

        [Fact]
        public void LoadedTranslationsMergeIntoTheTableAndFillPlaceholders()
        {
            Isolated.Run(() =>
            {
                SettingsTests.StartInMenu();
                Dictionary<string, string[]> saved = new Dictionary<string, string[]>();
                foreach (KeyValuePair<string, string[]> row in Localization.mDictionary) saved[row.Key] = (string[])row.Value.Clone();
                try
                {
                    int languages = Localization.knownLanguages.Length;
                    LocalizationExtension.LoadJSONLocalization(
                        "{\"restrictions\": {\"x\": \"y\"}," +
                        " \"English\": {\"greeting\": \"{settingsSound} for {name}{_hidden}\\\\nnow\", \"settingsMusic\": \"TUNES\"}," +
                        " \"Latin\": {\"settingsSound\": \"SONUS\"}}");

                    // A new language adds one column; "restrictions" is no language.
                    Assert.Equal(languages + 1, Localization.knownLanguages.Length);
                    Assert.Equal("Latin", Localization.knownLanguages[languages]);
                    Assert.DoesNotContain("restrictions", Localization.knownLanguages);
                    Assert.False(Localization.Exists("x"));
                    // A known language keeps its column and takes the new values.
                    Assert.Equal("TUNES", Localization.Get("settingsMusic"));
                    Assert.Equal("SOUND", Localization.Get("settingsSound"));

                    // The placeholders: another key, a value set at run time, a name starting with '_' dropped.
                    UUIExtendedLocalize title = SettingsTests.Find<UUIExtendedLocalize>("SettingsTitle");
                    title.SetSpecialValue("name", "Ann");
                    title.SetKey("greeting");
                    Assert.Equal("SOUND for Ann\nnow", Text("SettingsTitle"));

                    // In the new language a row it does not fill shows its key.
                    Localization.language = "Latin";
                    Assert.Equal("SONUS", Localization.Get("settingsSound"));
                    Assert.Equal("settingsMusic", Localization.Get("settingsMusic"));
                    Assert.Equal("greeting", Text("SettingsTitle"));
                }
                finally
                {
                    Localization.mDictionary.Clear();
                    foreach (KeyValuePair<string, string[]> row in saved) Localization.mDictionary[row.Key] = row.Value;
                    Localization.knownLanguages = saved["KEY"];
                    Localization.language = "English";
                }
            });
        }

        /// <summary>
        /// Every key the data names (world, mission, weapon and rank names, mission descriptions) has a
        /// text in every language, and in Polish and in English the menu, the store, the arsenal, the
        /// range, the overview, the world map, the briefing with its warning popup, the daily tasks, the crates,
        /// the leaderboards, the quit popup and the mission screens (the HUD with its items and powerup picker,
        /// the pause popup, a headshot ribbon, the failed screen, the success popup), and in Polish the tutorial's
        /// start and hints, show no key (a camelCase word or a key of the data), and in Polish no English text the data
        /// translates otherwise (a caption left untranslated).
        /// </summary>
        [Fact]
        public void TheKeysTheDataAndTheScreensUseHaveTexts()
        {
            Isolated.Run(() =>
            {
                // Started in Polish: the texts the game writes as a screen opens are Polish too.
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Polish");
                GameRun run;
                try { run = MenuPlay.Start(); }
                finally { Environment.SetEnvironmentVariable("GAME_LANGUAGE", null); }
                List<string> keys = new List<string>();
                foreach (ChallengeMissionSet set in Scenes.Data.worlds.missionSets)
                {
                    keys.Add(set.missionNameLocalizationKey);
                    foreach (ChallengeMission m in set.GetAllMissions())
                        keys.AddRange(new[] { m.missionScene.localizedNameKey, m.missionScene.description, m.missionScene.descriptionInMission });
                }
                foreach (WeaponItem w in Scenes.Data.weapons) keys.Add(w.localizedNameKey);
                foreach (RanksDefinition.Rank r in Scenes.Data.ranks.ranks) keys.Add(r.rankName);
                foreach (string key in keys)
                    for (int i = 0; i < Localization.knownLanguages.Length; i++)
                        Assert.True(Localization.Exists(key) && Localization.mDictionary[key][i] != key, key + " in " + Localization.knownLanguages[i]);

                int english = Array.IndexOf(Localization.knownLanguages, "English"), polish = Array.IndexOf(Localization.knownLanguages, "Polish");
                HashSet<string> untranslated = new HashSet<string>();
                foreach (string[] row in Localization.mDictionary.Values)
                    if (row[english] != row[polish]) untranslated.Add(row[english]);
                foreach (string language in new[] { "Polish", "English" })
                {
                    Localization.language = language;
                    foreach (string step in new[] { "", "StoreButton", "StoreBackButton ArsenalButton", "ArsenalBackButton ShootingRangeButton",
                        "ShootingRangeBackButton MenuButton Hub_overview StatsButton", "MenuButton Hub_mainScreen PlayButton harborButton harbor_primary0",
                        "StartMissionButton", "WarningBackButton MenuButton Hub_mainScreen OpenDailyTasks", "dailyTasksBack OpenCrates",
                        "cratesBack OpenLeaderboards", "playerLeaderboardsTabBack QuitButton" })
                    {
                        Walk(run, step);
                        Check(language, step, untranslated);
                    }
                    Assert.Equal(language == "Polish" ? "Czy chcesz wyjść z gry?" : "Do you want to quit the game?", Text("message"));
                    run.Click("cancelButton");
                }

                UserPreferences.Grenades = 1;  // the HUD shows its item buttons
                foreach (string language in new[] { "Polish", "English" })
                {
                    Localization.language = language;
                    MissionPlay.Launch(run, MissionPlay.Metro.missions[0]);
                    foreach (string step in new[] { "PowerupButton", "ClosePicker PauseButton", "ResumeButton" })
                    {
                        Walk(run, step);
                        Check(language, step, untranslated);
                        if (language == "English" && step == "PowerupButton")
                            Assert.Equal(new[] { "SLOW MOTION", "DIE HARD", "AWESOME AMMO", "MEGA CLIP" },
                                Array.ConvertAll(new[] { "slowMotion", "die_hard", "awesome_ammo", "mega_clip" }, k => Program.FindActive("Use_" + k).GetComponentInChildren<UILabel>().text));
                    }
                    MissionEndTests.KillEnemies(run, 1, true);
                    Assert.NotNull(Program.FindActive("HeadshotRibbonBasic"));
                    Check(language, "a headshot", untranslated);
                    PlayerManager.instance.playerHealth.TakeDamage(100000f, UnityEngine.Vector3.zero);
                    run.Wait(5f);
                    Assert.NotNull(Program.FindActive("UpgradeButton"));
                    Check(language, "the player's death", untranslated);

                    MissionPlay.Launch(run, MissionPlay.Harbor.missions[0]);
                    MissionEndTests.KillEnemies(run, 3, true);
                    run.Wait(10f);
                    Assert.NotNull(Program.FindActive("MissionCompleteLabel"));
                    Check(language, "the win", untranslated);
                    run.Click("NextButton");
                    run.Wait(3f);
                }

                // The tutorial, on a new profile in Polish: its start, then its hints.
                run.Quit();
                Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Polish");
                try { run = GameRun.Start(); }
                finally { Environment.SetEnvironmentVariable("GAME_LANGUAGE", null); }
                run.Wait(20f);
                foreach (string step in new[] { "BriefingOkButton", TutorialScene.StartButton })
                {
                    Walk(run, step);
                    Check("Polish", step, untranslated);
                }
                Assert.NotNull(Program.FindActive("TapToShootLabel"));
                MissionEndTests.KillEnemies(run, 2, true);
                run.Wait(2f);
                Assert.NotNull(Program.FindActive("AimingLabel"));
                Check("Polish", "the first wave", untranslated);
            });
        }

        private static void Walk(GameRun run, string step)
        {
            foreach (string name in step.Split(' ', StringSplitOptions.RemoveEmptyEntries)) { run.Click(name); run.Wait(1f); }
        }

        /// <summary>No shown text is a key, and in Polish none is an English text the data translates otherwise.</summary>
        private static void Check(string language, string step, HashSet<string> untranslated)
        {
            List<string> texts = new List<string>();
            foreach (UILabel l in UnityEngine.Object.FindObjectsOfType<UILabel>())
                if (l.gameObject.activeInHierarchy) texts.Add(l.text);
            foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
                if (t.gameObject.activeInHierarchy) texts.Add(t.text);
            foreach (string text in texts)
            {
                Assert.DoesNotMatch("[a-z][A-Z]", text);
                Assert.False(Localization.mDictionary.ContainsKey(text), text + " in " + language + " after " + step);
                if (language == "Polish") Assert.False(untranslated.Contains(text), text + " in Polish after " + step);
            }
        }
    }
}
