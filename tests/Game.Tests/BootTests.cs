using System.Diagnostics;
using System.IO;
using DeltaDNA;
using Galnovia;
using GameHost;
using UnityEngine;
using UnityHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot: mini splash, splash (quality, sign-in, version, sync, engagements), then the first scene.</summary>
    public class BootTests
    {
        [Fact]
        public void FirstRunLoadsTheTutorialMissionAndTheNextRunTheMainMenu()
        {
            string dataDir = Isolated.Run(() =>
            {
            GameRun run = GameRun.Start();
            run.Wait(30f);

            // A first install: the preloader sends the player into the first tutorial mission.
            Assert.Equal("Tutorial", GameRun.ActiveScene);
            Assert.Contains("Tutorial", GameRun.RootNames());
            Assert.Same(Scenes.Data.tutorialMissions[0], MonoSingleton<ChallengeBalance>.instance.currentMission);
            Assert.Equal("uzi", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));

            // Quality from the memory size: above 1 GB the saved (here default, unsaved) level stays.
            Assert.True(SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize > 1024);
            Assert.Equal(QualityController.QualityLevel.HIGH, QualityController.GetQuality());
            Assert.Equal((int)QualityController.QualityLevel.HIGH, QualitySettings.GetQualityLevel());
            Assert.True(QualityController.QualityWasNeverSet());

            // Signed in to the social platform and Firebase, the version checked, the profile synced
            // (nothing on either side yet), the engagement requests made on the started SDK.
            Assert.True(SocialManager.IsSignedIn);
            Assert.True(FirebaseManager.Instance.IsSignedIn);
            Assert.True(FirebaseManager.Instance.VersionChecked);
            Assert.True(FirebaseManager.Instance.IsLatestVersion);
            Assert.Contains(run.Log, l => l.EndsWith("SplashSceneSynchroDataResult: neverPlayedBefore"));
            Assert.True(DDNA.Instance.HasStarted);

            // The player gets through the tutorial (what its end saves), then leaves the game.
            MonoSingleton<TutorialManager>.instance.ForcePassTutorial();
            PersistentData.SetInt("ssg08", 1, true);
            PersistentDataAccessors.EquipItemToSlot("pistol", "ssg08");
            run.Quit();
            return run.DataDir;
            });

            // Next start on the same device: the saved profile is found and the menu comes up.
            Isolated.Run(() =>
            {
            GameRun.Start(dataDir).Wait(30f);
            Assert.Equal("MainMenu", GameRun.ActiveScene);
            Assert.Contains("UI Root", GameRun.RootNames());
            Assert.True(TutorialManager.TutorialPassed());
            Assert.Equal("uzi", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
            Assert.Equal("ssg08", EquipmentManager.Instance.GetPrimaryWeapon().itemKey);
            Assert.Equal(UIMapScreens.mainScreen.ToString(), MonoSingleton<UIMap>.instance.CurrentView);
            });
        }

        [Fact]
        public void ANewPlayerOnA1GBDeviceGetsTheQualityAndNoOldSaveMigration()
        {
            // The host itself on a device with 768 MB: the runtime's memory limit is what SystemInfo reads.
            string dataDir = GameRun.NewDataDir();
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Host.dll")
            {
                WorkingDirectory = System.AppContext.BaseDirectory,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.Environment["GAME_DATA_DIR"] = dataDir;
            start.Environment["DOTNET_GCHeapHardLimit"] = "0x30000000";
            using (Process host = Process.Start(start))
            {
                host.BeginErrorReadLine();
                host.StandardInput.Write("wait 30\n");
                host.StandardInput.Close();
                host.StandardOutput.ReadToEnd();
                host.WaitForExit();
            }
            string prefs = File.ReadAllText(Path.Combine(dataDir, "PlayerPrefs.json"));
            Assert.Contains("\"qualitySetting\"", prefs);
            Assert.DoesNotContain("Magnum044", prefs);
            Assert.DoesNotContain("world_uncovered_Metro", prefs);
        }
    }
}
