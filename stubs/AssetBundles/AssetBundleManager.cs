// Stand-in for Unity's AssetBundleManager sample as the game extends it (namespace AssetBundles): every bundle counts as present; assets come from UnityEngine.Resources.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// No server and no download: every bundle counts as cached, a preload marks it loaded at once,
    /// nothing is ever in progress (CheckProgress answers -1) and no download fails. An asset is
    /// looked up by its name alone through Resources.Load, so it shares one registry with the
    /// host's registered assets and gets Resources' blank placeholder of the asked type when none
    /// is registered; the manifest likewise is the asset registered as "AssetBundleManifest", else
    /// a blank one. A level load hands on to SceneManager.LoadSceneAsync.
    /// </summary>
    public class AssetBundleManager
    {
        static readonly List<string> loadedBundles = new List<string>();
        static AssetBundleManifest manifest;
        static string baseDownloadingURL = string.Empty;

        /// <summary>Build timestamp stored with the cached manifest; no manifest was ever saved here, so 0.</summary>
        public static int buildDateWhenManifestSaved = 0;

        /// <summary>Set by the game when its own manifest request fails; kept, nothing else reads it here.</summary>
        public static bool FailedToDownloadManifest = false;

        /// <summary>True while a manifest is at hand (after Initialize).</summary>
        public static bool Initialized { get { return manifest; } }

        public static AssetBundleManifest AssetBundleManifestObject { get { return manifest; } }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            baseDownloadingURL = absolutePath ?? string.Empty;
        }

        /// <summary>Loads the manifest: here it is at hand at once.</summary>
        public static AssetBundleLoadOperation Initialize()
        {
            if (!manifest)
                manifest = Resources.Load("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
            return new AssetBundleLoadAssetOperation(manifest);
        }

        public static bool IsBundleCached(string assetBundleName) { return true; }

        public static bool AreWeaponBundlesCached() { return true; }

        public static void PreLoadAssetBundle(string assetBundleName) { MarkLoaded(assetBundleName); }

        /// <summary>Progress of the running downloads, or -1 when none runs (always so here).</summary>
        public static float CheckProgress() { return -1f; }

        public static void CancelDownload() { }

        public static string GetDownloadError(string assetBundleName) { return null; }

        public static bool GetDownloadErrors(out string assetBundleName, out string error)
        {
            assetBundleName = null;
            error = null;
            return false;
        }

        /// <summary>A copy, so callers may unload while walking it.</summary>
        public static string[] GetLoadedAssetBundleNames() { return loadedBundles.ToArray(); }

        public static void UnloadAssetBundle(string assetBundleName) { loadedBundles.Remove(assetBundleName); }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            MarkLoaded(assetBundleName);
            UnityEngine.Object asset = Resources.Load(assetName, type);
            return new AssetBundleLoadAssetOperation(asset);
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            MarkLoaded(assetBundleName);
            return new AssetBundleLoadLevelOperation(levelName, isAdditive);
        }

        static void MarkLoaded(string assetBundleName)
        {
            if (!string.IsNullOrEmpty(assetBundleName) && !loadedBundles.Contains(assetBundleName))
                loadedBundles.Add(assetBundleName);
        }
    }
}
