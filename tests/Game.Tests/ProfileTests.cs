using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts for the profile and menu tests: a new process on a data folder (the engine reset and
    /// the game's statics on the profile path set back to their first values), and a start that
    /// ends in the main menu (the tutorial passed, as a player who finished it).
    /// </summary>
    internal static class ProfileRun
    {
        private static readonly Type[] ProcessStatics =
        {
            typeof(PersistentData), typeof(Galnovia.dataSynchro.PersistentDataSynchro).Assembly.GetType("Galnovia.AllKeysData"),
            typeof(UserPreferences), typeof(PrefsUpdater), typeof(QualityController), typeof(BackButtonManager),
            typeof(DailyChallengeController), typeof(SocialManager),
        };

        /// <summary>The first value of each static; an empty collection is kept as its type (a new one is made each time).</summary>
        private static readonly Dictionary<FieldInfo, object> Pristine = new Dictionary<FieldInfo, object>();

        private sealed class NewEmpty
        {
            public Type type;
        }

        /// <summary>The statics' first values, taken when the test assembly loads (before any test touched them).</summary>
        [ModuleInitializer]
        internal static void TakeFirstValues()
        {
            foreach (Type t in ProcessStatics)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    object value = f.GetValue(null);
                    ICollection collection = value as ICollection;
                    if (collection != null && !(value is Array))
                    {
                        if (collection.Count > 0) throw new InvalidOperationException(t + "." + f.Name + " starts with items");
                        value = new NewEmpty { type = value.GetType() };
                    }
                    Pristine[f] = value;
                }
            }
        }

        /// <summary>What a new process has: the statics of the profile store, its gates and the menu history as first loaded.</summary>
        public static void NewProcess()
        {
            foreach (KeyValuePair<FieldInfo, object> first in Pristine)
            {
                NewEmpty empty = first.Value as NewEmpty;
                first.Key.SetValue(null, empty != null ? Activator.CreateInstance(empty.type) : first.Value);
            }
        }

        /// <summary>The device restarted on that data folder, with nothing run yet (no scene).</summary>
        public static void Device(string dataDir)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
            Do(() => { EngineLoop.Reset(); NewProcess(); });
        }

        /// <summary>Game code called on the engine's main thread (where its continuations run), as the host does.</summary>
        public static void Do(System.Action action) { Frames.OnMainThread(action); }

        /// <summary>The game started as host/ does, in a new process on that folder.</summary>
        public static GameRun Start(string dataDir = null)
        {
            Device(dataDir ?? GameRun.NewDataDir());
            return GameRun.Start(Environment.GetEnvironmentVariable("GAME_DATA_DIR"));
        }

        /// <summary>Started and booted to the main menu: on a first install the tutorial is passed and the game restarted.</summary>
        public static GameRun StartInMenu(string dataDir = null)
        {
            GameRun run = Start(dataDir);
            run.Wait(30f);
            if (GameRun.ActiveScene != Scenes.MainMenu)
            {
                Do(() =>
                {
                    MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
                    PersistentData.SetInt("ssg08", 1, true);
                    PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
                });
                run.Quit();
                run = Start(run.DataDir);
                run.Wait(30f);
            }
            Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
            return run;
        }
    }

    /// <summary>Saved profile: PersistentData, UserPreferences, PersistentDataAccessors, PrefsUpdater.</summary>
    public class ProfileTests
    {
        private static WeaponItem Weapon(string key)
        {
            return Scenes.Data.weapons.Find(w => w.itemKey == key);
        }

        private static string Label(string name)
        {
            return Program.FindActive(name).GetComponent<UILabel>().text;
        }

        [Fact]
        public void CurrenciesInventorySlotsAndSettingsChangedInOneRunAreThereAfterARestart()
        {
            Isolated.Run(() =>
            {
                GameRun run = ProfileRun.StartInMenu();
                WeaponItem ak47 = Weapon("ak-47");   // 2500 coins
                WeaponItem mk11 = Weapon("mk11");    // 40 eagles
                WeaponItem m60 = Weapon("m60");      // 6000 coins

                ProfileRun.Do(() =>
                {
                    UserPreferences.SoftCurrency = 3000f;
                    UserPreferences.HardCurrency = 50f;
                    Assert.True(PersistentDataAccessors.BuyItem(ak47));
                    Assert.True(PersistentDataAccessors.BuyItem(mk11));
                    Assert.False(PersistentDataAccessors.BuyItem(m60));   // 500 coins left: not enough, nothing taken
                    PersistentDataAccessors.EquipItemToPrimarySlot(ak47.itemKey);
                    PersistentDataAccessors.EquipItemToSecondarySlot(mk11.itemKey);
                    UserPreferences.Medkits = 3;
                    UserPreferences.Grenades += 2;
                    UserPreferences.SwipeSensitivity = UserPreferences.swipeSensitivityHighValue;
                    UserPreferences.currentControlsType = ControlsType.GYRO;
                    QualityController.SetQuality(QualityController.QualityLevel.LOW);
                });
                int grenades = UserPreferences.Grenades;
                run.Wait(1f);
                Assert.Equal("500", Label("SoftCurrency"));
                run.Quit();

                ProfileRun.StartInMenu(run.DataDir).Wait(1f);
                ak47 = Weapon("ak-47");   // the new process's assets
                mk11 = Weapon("mk11");
                m60 = Weapon("m60");
                Assert.Equal(500f, UserPreferences.SoftCurrency);
                Assert.Equal(10f, UserPreferences.HardCurrency);
                Assert.Equal("500", Label("SoftCurrency"));
                Assert.Equal("10", Label("HardCurrency"));
                Assert.True(PersistentDataAccessors.ItemIsBought(ak47));
                Assert.True(PersistentDataAccessors.ItemIsBought(mk11));
                Assert.False(PersistentDataAccessors.ItemIsBought(m60));
                Assert.Equal(1, PersistentDataAccessors.AmountOfItem(ak47));
                Assert.Equal("ak-47", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
                Assert.Equal("mk11", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
                Assert.Equal(3, UserPreferences.Medkits);
                Assert.Equal(grenades, UserPreferences.Grenades);
                Assert.Equal(UserPreferences.swipeSensitivityHighValue, UserPreferences.SwipeSensitivity);
                Assert.Equal(ControlsType.GYRO, UserPreferences.currentControlsType);
                Assert.Equal(QualityController.QualityLevel.LOW, QualityController.GetQuality());
                Assert.Equal((int)QualityController.QualityLevel.LOW, QualitySettings.GetQualityLevel());
            });
        }

        // ---------------- PrefsUpdater: an older version's profile brought to the current one ----------------

        private const string Finished = "challenge_mission_finished_complete";

        [Theory]
        [InlineData(-1, true)]     // played before versioned prefs: every step from 0 runs
        [InlineData(7, true)]      // saved at version 7: the steps from 7 run
        [InlineData(-1, false)]    // a first launch: no step runs, the current version is written
        public void AnOlderProfileIsMigratedStepByStepToTheCurrentVersionAtStart(int savedVersion, bool playedBefore)
        {
            Isolated.Run(() =>
            {
                GameRun run = ProfileRun.Start();
                ChallengeMissionSet harbor = Scenes.Data.worlds.missionSets[0];
                ChallengeMission first = harbor.missions[0], second = harbor.missions[1];
                // What the older version left on the device before this start's splash runs.
                ProfileRun.Do(() =>
                {
                    if (playedBefore) ObscuredPrefs.SetInt("qualitySetting", 1);
                    if (savedVersion >= 0)
                    {
                        PersistentData.SetInt("AppPrefsVersion", savedVersion, false);
                        harbor.CurrentPrimary = 2;
                    }
                    ObscuredPrefs.SetBool(Finished + "StartTutorialAllInOne", true);
                    ObscuredPrefs.SetBool(Finished + "Start_666", true);
                    ObscuredPrefs.SetInt("new_medkit_item", 4);
                    ObscuredPrefs.SetBool("challenge_mission_star_for_complete" + first.PrefsUniqueKey, true);
                    ObscuredPrefs.SetBool("challenge_mission_star_for_headshots" + first.PrefsUniqueKey, true);
                    ObscuredPrefs.SetBool("challenge_mission_star_for_health" + second.PrefsUniqueKey, true);
                    PlayerPrefs.Save();
                });
                run.Wait(30f);

                bool all = playedBefore && savedVersion < 0;
                bool migrated = playedBefore;
                Assert.Equal(9, PersistentData.GetInt("AppPrefsVersion"));
                // 0 to 1: the Magnum granted; 1 to 2: the world's progress from the finished missions;
                // 3 to 4: the first upgrade counted as done.
                Assert.Equal(all, ObscuredPrefs.HasKey("Magnum044"));
                Assert.Equal(all, UserPreferences.FirstUpgradeDone);
                Assert.Equal(migrated ? 2 : 0, harbor.CurrentPrimary);
                // 7 to 8: the medkits of the old key added, the old key gone.
                Assert.Equal(migrated ? 4 : 0, UserPreferences.Medkits);
                Assert.Equal(!migrated, ObscuredPrefs.HasKey("new_medkit_item"));
                // 8 to 9: the stars of the missions before the current one packed into one key each.
                Assert.Equal(migrated ? 2 : 0, first.StarsTaken);
                Assert.Equal(migrated ? 1 : 0, second.StarsTaken);
                Assert.Equal(!migrated, ObscuredPrefs.HasKey("challenge_mission_star_for_complete" + first.PrefsUniqueKey));
            });
        }

        // ---------------- the stored keys: encrypted and plain, every type, across a restart ----------------

        public static IEnumerable<object[]> Values()
        {
            foreach (bool encrypt in new[] { true, false })
            {
                yield return new object[] { "xpCountKey", 1234, encrypt };
                yield return new object[] { "scoreMult", 1.75f, encrypt };
                yield return new object[] { "pistol", "ak-47", encrypt };
                yield return new object[] { "world_uncovered_Metro", true, encrypt };
                yield return new object[] { "facebookShareLastTime", 1733999999123L, encrypt };
            }
        }

        private static void Write(string key, object value, bool encrypt)
        {
            if (value is int) PersistentData.SetInt(key, (int)value, encrypt);
            else if (value is float) PersistentData.SetFloat(key, (float)value, encrypt);
            else if (value is string) PersistentData.SetString(key, (string)value, encrypt);
            else if (value is bool) PersistentData.SetBool(key, (bool)value, encrypt);
            else PersistentData.SetLong(key, (long)value, encrypt);
        }

        private static object Read(string key, object value, PersistentData.StartTrackMode mode)
        {
            if (value is int) return PersistentData.GetInt(key, -1, mode);
            if (value is float) return PersistentData.GetFloat(key, -1f, mode);
            if (value is string) return PersistentData.GetString(key, "none", mode);
            if (value is bool) return PersistentData.GetBool(key, false, mode);
            return PersistentData.GetLong(key, -1L, mode);
        }

        [Theory]
        [MemberData(nameof(Values))]
        public void AKeyWrittenEncryptedOrPlainReadsBackAfterARestartWhicheverWayItIsAskedFor(string key, object value, bool encrypt)
        {
            Isolated.Run(() =>
            {
                string dir = GameRun.NewDataDir();
                ProfileRun.Device(dir);
                Write(key, value, encrypt);
                PersistentData.Save();

                ProfileRun.Device(dir);
                Assert.True(PersistentData.IsTracked(key));
                // A tracked key is read from the store it was written to, whatever start mode the reader names.
                Assert.Equal(value, Read(key, value, encrypt ? PersistentData.StartTrackMode.notEncrypted : PersistentData.StartTrackMode.encrypted));
                Dictionary<string, object> image = PersistentData.GetWholeSavedData();
                Assert.Contains(image, p => p.Key.StartsWith(key.Replace(".", "%_d") + "_") && p.Key.EndsWith("e") == encrypt && p.Value.Equals(value));
            });
        }

        [Theory]
        [MemberData(nameof(Values))]
        public void AKeyAnOlderVersionWroteStraightToTheStoresIsReadAndTakenIntoTheStartModesStore(string key, object value, bool encrypt)
        {
            Isolated.Run(() =>
            {
                // Older versions wrote through the anti-cheat prefs directly (longs and bools included):
                // the first read finds the value and tracks the key, moving it to plain when asked to.
                string dir = GameRun.NewDataDir();
                ProfileRun.Device(dir);
                if (value is int) ObscuredPrefs.SetInt(key, (int)value);
                else if (value is float) ObscuredPrefs.SetFloat(key, (float)value);
                else if (value is string) ObscuredPrefs.SetString(key, (string)value);
                else if (value is bool) ObscuredPrefs.SetBool(key, (bool)value);
                else ObscuredPrefs.SetLong(key, (long)value);
                PersistentData.Save();

                ProfileRun.Device(dir);
                Assert.False(PersistentData.IsTracked(key));
                PersistentData.StartTrackMode mode = encrypt ? PersistentData.StartTrackMode.encrypted : PersistentData.StartTrackMode.notEncrypted;
                Assert.Equal(value, Read(key, value, mode));
                Assert.True(PersistentData.IsTracked(key));
                PersistentData.Save();

                ProfileRun.Device(dir);
                Assert.Equal(value, Read(key, value, PersistentData.StartTrackMode.dont));
                Assert.Contains(PersistentData.GetWholeSavedData(), p => p.Key.EndsWith("e") == encrypt && p.Value.Equals(value));
            });
        }

        [Fact]
        public void AKeyNeverWrittenReadsItsDefaultAndADeletedOneIsGoneAfterARestart()
        {
            Isolated.Run(() =>
            {
                string dir = GameRun.NewDataDir();
                ProfileRun.Device(dir);
                Assert.Equal(7, PersistentData.GetInt("medkit", 7));
                Assert.False(PersistentData.HasKey("medkit"));
                PersistentData.SetInt("medkit", 2);
                PersistentData.SetString("weapon", "uzi", false);
                Assert.Equal(2, PersistentData.GetInt("medkit", 7));
                PersistentDataAccessors.RemoveItemFromSlot("weapon", "uzi");
                PersistentData.Save();

                ProfileRun.Device(dir);
                Assert.Equal(2, PersistentData.GetInt("medkit", 7));
                Assert.False(PersistentData.HasKey("weapon"));
                Assert.Equal(string.Empty, PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
            });
        }
    }
}
