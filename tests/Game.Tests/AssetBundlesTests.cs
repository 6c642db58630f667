using System.IO;
using AssetBundles;
using CodeStage.AntiCheat.ObscuredTypes;
using GameHost;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Asset bundles: BundleDownloadManager's start-up (manifest from the bundle server on
    /// this machine, the cache cleared for a newer build, the old mission bundles removed once),
    /// the preloads, the download bar and its error, PopupLoader's popups from "popup-bundle".
    /// </summary>
    public class AssetBundlesTests
    {
        private static string MakeFile(string dir, string relative)
        {
            string path = Path.Combine(dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "bundle");
            return Path.GetDirectoryName(path);
        }

        [Fact]
        public void TheStartInitializesTheBundlesFromThisMachineAndRemovesTheOldOnesOnce()
        {
            Isolated.Run(() =>
            {
                string dir = GameRun.NewDataDir();
                string cached = MakeFile(dir, "UnityCache/Shared/0a1b2c/__data");
                string harbor = MakeFile(dir, "Bundles/a/harborMission328475.unity3d");
                string metro = MakeFile(dir, "Bundles/b/metroMission56789.unity3d");
                string other = MakeFile(dir, "Bundles/c/africaMission1.unity3d");

                GameRun run = GameRun.Start(dir);
                run.Wait(6f);
                Assert.NotEqual(Scenes.MiniSplash, GameRun.ActiveScene);
                Assert.True(BundleDownloadManager.Initialized);
                // The manifest is asked of the configured server on this machine; no server answers.
                Assert.Contains("WWW request (no network here): " + BundlesScene.ServerAddress + "Android/Android", run.Log);
                Assert.DoesNotContain(run.Log, l => l.Contains("bundles.example"));
                Assert.True(AssetBundleManager.FailedToDownloadManifest);
                // A build newer than the saved manifest: every cached bundle folder goes, the cache folder stays.
                Assert.False(Directory.Exists(cached));
                Assert.True(Directory.Exists(Path.Combine(dir, "UnityCache/Shared")));
                // The old missions' bundles are removed, others kept, and that is remembered.
                Assert.False(Directory.Exists(harbor));
                Assert.False(Directory.Exists(metro));
                Assert.True(Directory.Exists(other));
                Assert.True(ObscuredPrefs.GetBool("oldBundlesRemoved"));
                run.Quit();

                // The next start leaves a bundle of the same name alone: the removal runs once per install;
                // the manifest was saved with this build, so the cache is kept.
                string again = MakeFile(dir, "Bundles/d/desertMission97089.unity3d");
                string metroCached = MakeFile(dir, "UnityCache/Shared/metro/metro");
                GameRun.Start(dir).Wait(6f);
                Assert.True(BundleDownloadManager.Initialized);
                Assert.True(Directory.Exists(again));
                Assert.True(Directory.Exists(metroCached));
                Assert.True(AssetBundleManager.IsBundleCached("metro"));
            });
        }

        [Fact]
        public void AWorldNotShippedAsksForTheDownloadAndWithNoServerShowsTheDownloadError()
        {
            Isolated.Run(() =>
            {
                GameRun run = MenuPlay.Start();
                run.Click("PlayButton");
                run.Click("metroButton");
                run.Click("metro_survival");
                run.Click(MissionMapScene.StartButton);
                run.Wait(0.5f);
                Assert.Equal("DOWNLOAD MISSION", MenuPlay.Text("title"));
                run.Click("confirmButton");
                run.Wait(1f);
                Assert.Equal("DOWNLOAD ERROR", MenuPlay.Text("title"));
                Assert.Contains("/Android/metro", AssetBundleManager.GetDownloadError("metro"));
                Assert.False(AssetBundleManager.IsBundleCached("metro"));
                Assert.Equal(Scenes.MainMenu, GameRun.ActiveScene);
            });
        }

        [Fact]
        public void AWorldPreloadWithEveryBundleCachedQueuesNothingAndFinishesAtOnce()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                DownloadProgressBar bar = Object.FindObjectOfType<DownloadProgressBar>();
                Assert.False(bar.downloadProgressBar.activeSelf);
                int loaded = AssetBundleManager.GetLoadedAssetBundleNames().Length;
                bool finished = false;
                ChallengeMissionSet set = Scenes.Data.worlds.missionSets[0];
                // As the mission slot's download confirmation starts it.
                Frames.OnMainThread(() =>
                {
                    BundleDownloadManager.Instance.PreloadWorld(set, () => finished = true);
                    DownloadProgressBar.ShowDownloader = true;
                });
                // Nothing to wait for: every mission's bundle is cached, so the preload ends within the call.
                Assert.True(finished);
                Assert.False(BundleDownloadManager.Instance.PreloadingWorld);
                Assert.Equal(set.GetAllMissions().Count, BundleDownloadManager.Instance.PreloadingWorldCountToDownload);
                Assert.Equal(loaded, AssetBundleManager.GetLoadedAssetBundleNames().Length);
                // With no preload running the bar stays hidden, its value at 0.
                run.Wait(0.1f);
                Assert.False(bar.downloadProgressBar.activeSelf);
                Assert.Equal(0f, bar.progressBar.value);
            });
        }

        [Fact]
        public void APopupIsLoadedFromThePopupBundleOnceAndKeptAcrossScenes()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                PopupLoader loader = PopupLoader.Instance;
                ConfirmMonit first = null, second = null;
                Frames.OnMainThread(() => loader.GetPopup<ConfirmMonit>(p => first = p));
                run.Wait(0.1f);
                Assert.NotNull(first);
                Assert.Contains("popup-bundle", AssetBundleManager.GetLoadedAssetBundleNames());
                Assert.Same(loader.Camera2D.transform, first.transform.parent);
                Assert.Same(first, loader.CurrentPopups["ConfirmMonit"]);

                Frames.OnMainThread(() => loader.GetPopup<ConfirmMonit>(p => second = p));
                run.Wait(0.1f);
                Assert.Same(first, second);
                Assert.Single(loader.Camera2D.GetComponentsInChildren<ConfirmMonit>(true));

                // A scene load keeps it (only RewardsController is dropped on a load).
                Frames.OnMainThread(() => loader.GetPopup<RewardsController>(p => { }));
                run.Wait(0.1f);
                Assert.True(loader.CurrentPopups.ContainsKey("RewardsController"));
                Frames.OnMainThread(() => SceneLoader.Instance.LoadMainMenu(UIMapScreens.mainScreen.ToString()));
                run.Wait(2f);
                Assert.True(first != null);
                Assert.Same(first, loader.CurrentPopups["ConfirmMonit"]);
                Assert.False(loader.CurrentPopups.ContainsKey("RewardsController"));
            });
        }

        [Fact]
        public void A3DPopupRaisesTheCameraDepthEachTimeItIsAskedForAndHidingRestoresIt()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                PopupLoader loader = PopupLoader.Instance;
                float depth = loader.Camera3D.depth;
                // A popup drawn in front of the 3D camera, at a depth of its own.
                Assert.False(loader.CurrentPopups.ContainsKey("ConfirmMonit"));
                ConfirmMonit prefab = Resources.Load<ConfirmMonit>("ConfirmMonit-Prefab");
                prefab.Require3DCamera = true;
                prefab.CameraDepth = depth + 5f;
                for (int i = 0; i < 2; i++)
                {
                    Frames.OnMainThread(() => loader.GetPopup<ConfirmMonit>(p => p.Show("NOTE", "text", "OK")));
                    run.Wait(0.1f);
                    Assert.Equal(depth + 5f, loader.Camera3D.depth);
                    Frames.OnMainThread(() => loader.HidePopup<ConfirmMonit>());
                    run.Wait(0.1f);
                    Assert.Equal(depth, loader.Camera3D.depth);
                }
            });
        }

        [Fact]
        public void APopupMissingFromTheBundleFailsOncePerRequest()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                PopupLoader loader = PopupLoader.Instance;
                int found = 0, failed = 0, failedAgain = 0;
                // No LowRamPopup prefab in the popup bundle (it lives in the splash scene).
                Frames.OnMainThread(() => loader.GetPopup<LowRamPopup>(p => found++, () => failed++));
                run.Wait(0.1f);
                Assert.Equal(0, found);
                Assert.Equal(1, failed);
                Assert.False(loader.CurrentPopups.ContainsKey("LowRamPopup"));
                Assert.False(EngineLoop.HasQuit);

                // Asked again: this request fails, the first one is not told again.
                Frames.OnMainThread(() => loader.GetPopup<LowRamPopup>(p => found++, () => failedAgain++));
                run.Wait(0.1f);
                Assert.Equal(0, found);
                Assert.Equal(1, failed);
                Assert.Equal(1, failedAgain);
            });
        }

        [Fact]
        public void TwoRequestsInOneFrameGetTheOneLoadedPopup()
        {
            Isolated.Run(() =>
            {
                GameRun run = SettingsTests.StartInMenu(open: false);
                PopupLoader loader = PopupLoader.Instance;
                BonusInfoMonit first = null, second = null;
                int failed = 0;
                Frames.OnMainThread(() =>
                {
                    loader.GetPopup<BonusInfoMonit>(p => first = p, () => failed++);
                    loader.GetPopup<BonusInfoMonit>(p => second = p, () => failed++);
                });
                run.Wait(0.1f);
                Assert.NotNull(first);
                Assert.Same(first, second);
                Assert.Equal(0, failed);
                Assert.Single(loader.Camera2D.GetComponentsInChildren<BonusInfoMonit>(true));
            });
        }
    }
}
