using UnityEngine;
using static GameHost.Unity;

namespace GameHost
{
    /// <summary>
    /// The asset bundles as the scenes hold them: the bundle server address that the
    /// BundleDownloadManager serializes, pointed at this machine (no run calls an outside address),
    /// and in the main menu the download progress bar the world and weapon preloads show.
    /// </summary>
    public static class BundlesScene
    {
        /// <summary>The bundle server on this machine, per bundle version as the game's own address has it.</summary>
        public static readonly string ServerAddress = "http://127.0.0.1:8080/bundles/beta/" + CurrentBundleVersion.version + "/";

        /// <summary>The persistent BundleDownloadManager's server address (it is read when the mini splash initializes the bundles).</summary>
        public static void BuildPersistent()
        {
            BundleDownloadManager manager = Object.FindObjectOfType<BundleDownloadManager>();
            if (manager != null) Set(manager, "bundleServerAddress", ServerAddress);
        }

        /// <summary>The main menu's download bar: hidden until a preload with ShowDownloader runs.</summary>
        public static void BuildMainMenu(Transform uiRoot)
        {
            GameObject go = Obj("DownloadProgressBar", uiRoot);
            DownloadProgressBar bar = Add<DownloadProgressBar>(go);
            bar.downloadProgressBar = Obj("DownloadBar", go.transform);
            bar.progressBar = Add<UIProgressBar>(bar.downloadProgressBar);
            Add<UISprite>(Obj("Foreground", bar.downloadProgressBar.transform));
            bar.downloadProgressBar.SetActive(false);
        }
    }
}
