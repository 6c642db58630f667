// Stand-in for Unity's AssetBundleManager sample as the game extends it (namespace AssetBundles): bundles shipped (bundle.txt) or in the cache folder are present, others are downloaded from the source URL into the cache; assets come from UnityEngine.Resources.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// A bundle counts as cached when the build ships it (listed in Resources' "bundle") or when its
    /// file is in the cache folder (persistentDataPath/UnityCache/Shared/NAME/NAME, where the game's
    /// AssetBundlesRemover finds and removes it). A preload of any other bundle downloads it through
    /// WWW from the source URL (SOURCE + platform + "/" + NAME); the manager object's Update writes
    /// an arrived bundle to the cache and keeps a failed download's error until CancelDownload.
    /// An asset is looked up by its name alone through Resources.Load, so it shares one registry
    /// with the host's registered assets and gets Resources' blank placeholder of the asked type
    /// when none is registered; the manifest likewise is the asset registered as
    /// "AssetBundleManifest", else a blank one. A level load hands on to SceneManager.LoadSceneAsync.
    /// </summary>
    public class AssetBundleManager : MonoBehaviour
    {
        static readonly List<string> loadedBundles = new List<string>();
        static readonly Dictionary<string, WWW> downloads = new Dictionary<string, WWW>();
        static readonly Dictionary<string, string> errors = new Dictionary<string, string>();
        static List<string> shipped;
        static AssetBundleManifest manifest;
        static AssetBundleManager instance;
        static string baseDownloadingURL = string.Empty;

        static string CachePath(string name) { return Path.Combine(Application.persistentDataPath, "UnityCache", "Shared", name, name); }
        static string DatePath { get { return Path.Combine(Application.persistentDataPath, "UnityCache", "manifestBuildDate"); } }

        /// <summary>Build date (seconds from 1970) saved with the manifest in the cache folder; 0 when none was saved.</summary>
        public static int buildDateWhenManifestSaved
        {
            get { int date; return File.Exists(DatePath) && int.TryParse(File.ReadAllText(DatePath), out date) ? date : 0; }
        }

        /// <summary>Set by the game when its own manifest request fails; kept, nothing else reads it here.</summary>
        public static bool FailedToDownloadManifest = false;

        /// <summary>True while a manifest is at hand (after Initialize).</summary>
        public static bool Initialized { get { return manifest; } }

        public static AssetBundleManifest AssetBundleManifestObject { get { return manifest; } }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            baseDownloadingURL = (absolutePath ?? string.Empty) + Utility.GetPlatformName() + "/";
        }

        /// <summary>Loads the manifest (at hand at once), saves it with this build's date, and makes the manager's object.</summary>
        public static AssetBundleLoadOperation Initialize()
        {
            if (!manifest)
                manifest = Resources.Load("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
            Directory.CreateDirectory(Path.GetDirectoryName(DatePath));
            File.WriteAllText(DatePath, DDebug.GetSecondsFrom1970ToBuildDate().ToString());
            if (!instance)
            {
                instance = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return new AssetBundleLoadAssetOperation(manifest);
        }

        public static bool IsBundleCached(string assetBundleName)
        {
            if (shipped == null)
                shipped = new List<string>(Resources.Load<TextAsset>("bundle").text.Replace("\r", "").Split('\n'));
            return shipped.Contains(assetBundleName) || File.Exists(CachePath(assetBundleName));
        }

        public static bool AreWeaponBundlesCached()
        {
            if (manifest)
                foreach (string name in manifest.GetAllAssetBundles())
                    if (name.StartsWith("weapon_") && !IsBundleCached(name)) return false;
            return true;
        }

        /// <summary>A cached bundle is marked loaded; another starts downloading unless it already is.</summary>
        public static void PreLoadAssetBundle(string assetBundleName)
        {
            if (IsBundleCached(assetBundleName)) MarkLoaded(assetBundleName);
            else if (!downloads.ContainsKey(assetBundleName)) downloads[assetBundleName] = new WWW(baseDownloadingURL + assetBundleName);
        }

        /// <summary>Mean progress of the running downloads, or -1 when none runs.</summary>
        public static float CheckProgress()
        {
            if (downloads.Count == 0) return -1f;
            float sum = 0f;
            foreach (WWW www in downloads.Values) sum += www.progress;
            return sum / downloads.Count;
        }

        /// <summary>Stops the running downloads and forgets the errors.</summary>
        public static void CancelDownload()
        {
            foreach (WWW www in downloads.Values) www.Dispose();
            downloads.Clear();
            errors.Clear();
        }

        public static string GetDownloadError(string assetBundleName)
        {
            string error;
            return errors.TryGetValue(assetBundleName, out error) ? error : null;
        }

        public static bool GetDownloadErrors(out string assetBundleName, out string error)
        {
            assetBundleName = null;
            error = null;
            foreach (KeyValuePair<string, string> e in errors)
            {
                assetBundleName = e.Key;
                error = e.Value;
                return true;
            }
            return false;
        }

        /// <summary>A finished download goes to the cache, or leaves its error.</summary>
        void Update()
        {
            foreach (string name in new List<string>(downloads.Keys))
            {
                WWW www = downloads[name];
                if (!www.isDone) continue;
                downloads.Remove(name);
                if (!string.IsNullOrEmpty(www.error))
                    errors[name] = "Failed downloading bundle " + name + " from " + www.url + ": " + www.error;
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CachePath(name)));
                    File.WriteAllBytes(CachePath(name), www.bytes);
                    MarkLoaded(name);
                }
                www.Dispose();
            }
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
