/*
 * A persistent singleton that sets up AssetBundleManager and downloads mission scene and weapon
 * bundles ahead of use. Awake clears some old cached bundles once, reads the bundle name list,
 * publishes Instance and starts a progress logger. Initialize sets the server URL, fetches the
 * manifest with a timeout and may clear the cache. Each Preload method cancels any
 * AssetBundleManager download in progress and starts a coroutine guarded by its own flag, so a
 * call made while that coroutine runs is ignored. The coroutines queue uncached bundles and wait
 * until CheckProgress reports -1 or less before calling back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AssetBundles;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BundleDownloadManager : MonoBehaviour
{
	public static BundleDownloadManager Instance = null;

	public bool PreloadingWorld = false;
	public bool PreloadingWeapons      = false;

	private bool initializing = false;
	private bool initialized = false;
	public static bool ManagerInitialzeFailed = false;
	public static List<string> StreamingAssetsBundleNames;

	public static bool Initialized
	{
		// This reads through Instance, so it can be used only after Awake has assigned it.
		get { return Instance.initialized; }
	}

	[NonSerialized]
    public bool LogProgress = true;
	public float LogDelay = 0.5f;

	private IEnumerator preloadWorldRequest = null;
	private IEnumerator preloadWeaponsRequest = null;
	private IEnumerator preloadSceneRequest = null;

	public bool PreloadingScene { get; private set; }
	public int PreloadingWorldCountToDownload { get; private set; }
	public int PreloadingWorldCountDownloaded { get; private set; }  
    
    /// <summary>
    /// This field is serialized, so an inspector value replaces the initializer; it must end with a
    /// slash because the manifest path is appended directly.
    /// </summary>
    [SerializeField]
    private string bundleServerAddress = @"https://bundles.example/beta/" + (CurrentBundleVersion.version + "") + @"/"; 

    private readonly string oldBundlesRemovedKey = "oldBundlesRemoved";
    private bool oldBundlesRemoved {
        get { return ObscuredPrefs.GetBool(oldBundlesRemovedKey); }
        set { ObscuredPrefs.SetBool(oldBundlesRemovedKey, value); }
    }

    void Awake()
    {
        // This runs only while the stored flag is false, so these three bundles are removed from
        // the cache once and skipped on later launches.
        if (!oldBundlesRemoved) {
            AssetBundlesRemover.RemoveAssetBundleFromCache("harborMission328475");
            AssetBundlesRemover.RemoveAssetBundleFromCache("metroMission56789");
            AssetBundlesRemover.RemoveAssetBundleFromCache("desertMission97089");
            oldBundlesRemoved = true;
        }
		BundleDownloadManager.StreamingAssetsBundleNames = this.GetstreamingAssetsBundleNames();
		BundleDownloadManager.Instance = this;
        // The object is kept across scene loads so that Instance and its running coroutines stay
        // valid.
        DontDestroyOnLoad(this);
        StartCoroutine(CheckProgress());
    }

	/*
	 * 	Reads from the predefined bundle.txt file and returns a list<string> of all strings.
	 * 	This will not verify if they exist, please make sure that you don't have unnecessary
	 * 	strings.
	 *  
     */
	public List<string> GetstreamingAssetsBundleNames()
	{
		List<string> AssetBundleNames = new List<string>();
		TextAsset BundleNames     = Resources.Load<TextAsset>("bundle");
		string[] arr          = BundleNames.text.Split('\n');
		foreach (var str in arr)
		{
			// Trimming the carriage return handles CRLF files, and removing string.Empty after
			// each add drops blank lines: "a\r\nb\r\n" becomes a and b.
			AssetBundleNames.Add(str.Trim('\r'));
			AssetBundleNames.Remove(string.Empty);
		}

		return AssetBundleNames;
	}

    public IEnumerator Initialize()
    {
        DDebug.Log("Waiting for caching ready", LogTags.assetBundles);
        Stopwatch timer = Stopwatch.StartNew();
    	// Waits for Unity's caching system before the cache checks and removals below.
    	yield return new WaitUntil(() => Caching.ready);
        timer.Stop();
        DDebug.Log("Caching was ready in: " + timer.Elapsed.TotalSeconds, LogTags.assetBundles);

        // Clearing initialized here lets Initialize run again if AssetBundleManager has lost its
        // own initialization.
        if (!AssetBundleManager.Initialized)
        {
            BundleDownloadManager.Instance.initialized = false;
        }

        if (!BundleDownloadManager.Instance.initializing && !BundleDownloadManager.Instance.initialized)
        {
            // This value is read before AssetBundleManager.Initialize runs and is compared below
            // with the current build date.
            int BundleCreationTimeStamp = AssetBundles.AssetBundleManager.buildDateWhenManifestSaved;

            // CancelDownload from AssetBundleManager
            AssetBundleManager.CancelDownload();

            BundleDownloadManager.Instance.initializing = true;

            AssetBundleManager.SetSourceAssetBundleURL(bundleServerAddress);
            Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.STATS, "Bundle server address is: " + bundleServerAddress);
            DDebug.Log("Bundle server address is: " + bundleServerAddress, LogTags.assetBundles);

            // Initialize AsssetBundleManifest which loads the AssetBundleManifest object.
            WWW www = new WWW(bundleServerAddress + AssetBundles.Utility.GetPlatformName() + @"/" + AssetBundles.Utility.GetPlatformName());
            // The manifest URL is the server address followed by the platform name twice, for
            // example Android/Android. The timer uses real time, so a paused or slowed game does
            // not stretch the 3 second limit.
            float oldTime = Time.realtimeSinceStartup;
            bool disposed = false;
            while (!www.isDone)
            {
                if (Time.realtimeSinceStartup - oldTime > 3f)
                {
                    // On timeout, the request is left to finish and is disposed later by
                    // DisposeWWWAfterIsDone, while the manifest is marked as failed.
                    StartCoroutine(DisposeWWWAfterIsDone(www));
                    disposed = true;
                    AssetBundleManager.FailedToDownloadManifest = true;
                    break;
                }
                
                yield return null;
            }

            if (!disposed && !string.IsNullOrEmpty(www.error))
            {
                AssetBundleManager.FailedToDownloadManifest = true;
            }

            // This is called on success and on failure alike, after FailedToDownloadManifest has
            // been set.
            AssetBundleManager.Initialize();

            yield return new WaitWhile(() => !AssetBundleManager.AssetBundleManifestObject);

            int bundleDateNow = DDebug.GetSecondsFrom1970ToBuildDate();

			if (AssetBundleManager.AssetBundleManifestObject)
            {
                // When the build date in seconds exceeds the timestamp saved with the manifest,
                // NukeCache is called, as the log line states.
                if (bundleDateNow > BundleCreationTimeStamp)
                {
                    AssetBundlesRemover.NukeCache();
                    DDebug.Log("Update detected. Nuking cache !", LogTags.defaultTag);
                }
			}
			else
            {
                DDebug.LogError("Asset bundles were not initialized correctly, all failsafes failed ", LogTags.assetBundles);
            }

            BundleDownloadManager.Instance.initializing = false;
            BundleDownloadManager.Instance.initialized = true;
        }
    }

    public void CancelPreloading()
    {
        AssetBundleManager.CancelDownload();
		// This stops only the world preload coroutine; weapon and scene preloads are reached only
		// through the CancelDownload call above.
		StopCoroutine(this.preloadWorldRequest);
        this.PreloadingWorld = false;
    }

    public void PreloadWorld(ChallengeMissionSet set, System.Action onFinished = null)
    {
        if (!PreloadingWorld)
        {
            // Cancelling first stops whatever bundle download AssetBundleManager is running before
            // this set starts.
            AssetBundleManager.CancelDownload();
			this.preloadWorldRequest = PreloadWorldCoroutine(set, onFinished);
			StartCoroutine(this.preloadWorldRequest);
		}
    }
    
    public void PreloadWeapons(System.Action onFinished = null)
    {
        if (!PreloadingWeapons)
        {
            AssetBundleManager.CancelDownload();
			this.preloadWeaponsRequest = PreloadWeaponsCoroutine(onFinished);
			StartCoroutine(this.preloadWeaponsRequest);
		}
    }

    public void PreloadScene(ChallengeMission mission, System.Action onFinished = null, System.Action onError = null)
    {
        if (!PreloadingScene)
        {
            AssetBundleManager.CancelDownload();
			this.preloadSceneRequest = PreloadSceneCoroutine(mission, onFinished, onError);
			StartCoroutine(this.preloadSceneRequest);
		}
    }

    string lastBundleDownloaded;

    private IEnumerator PreloadWorldCoroutine(ChallengeMissionSet set, System.Action onFinished = null)
    {
        PreloadingWorld = true;

        if (set != null)
        {
            // Counts every mission in the set, cached or not.
            PreloadingWorldCountToDownload = set.GetAllMissions().Count;
        }
        else
        {
            DDebug.LogError("Set is null in preload world coroutine!", LogTags.defaultTag);
            PreloadingWorld = false;
            yield break;
        }
        
		foreach (ChallengeMission mission in set.GetAllMissions())
        {
			// CancelPreloading clears this flag, which ends the loop before the next mission.
			if (!PreloadingWorld) { break; }
			
			// Bundle names are the lowercased scene names; cached bundles are skipped, and each
			// new request is spaced 0.1 seconds apart.
			if (!AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
            {
                lastBundleDownloaded = mission.name.ToLower();
				AssetBundleManager.PreLoadAssetBundle(mission.SceneName.ToLower());
				yield return new WaitForSeconds(0.1f);
			}
		}

		// A CheckProgress value of -1 or below means no download is in progress, so onFinished
		// runs after the last queued bundle.
		yield return new WaitUntil(() => AssetBundleManager.CheckProgress() <= -1f);

		if (onFinished != null)
        {
			onFinished();
		}
		PreloadingWorld = false;
	}

	private IEnumerator PreloadWeaponsCoroutine(System.Action onFinished = null)
    {
		PreloadingWeapons               = true;
		// Stores the weapon count in the same property the world preload uses.
		PreloadingWorldCountToDownload  = EquipmentManager.Instance.GetAllAvailableWeapons().Count;

		foreach (WeaponItem weapon in EquipmentManager.Instance.GetAllAvailableWeapons())
        {
			if (!PreloadingWeapons) { break; }
			
			// Weapon bundles are named weapon_ plus the lowercased item key, so a key of AK47 maps
			// to weapon_ak47.
			if (!AssetBundleManager.IsBundleCached("weapon_" + weapon.itemKey.ToLower()))
            {
				lastBundleDownloaded = "weapon_" + weapon.itemKey.ToLower();
				AssetBundleManager.PreLoadAssetBundle("weapon_" + weapon.itemKey.ToLower());
				yield return new WaitForSeconds(0.1f);
			}
		}

		yield return new WaitUntil(() => AssetBundleManager.CheckProgress() <= -1f);

		if (onFinished != null)
        {
			onFinished();
		}
		PreloadingWeapons = false;
	}

	private IEnumerator PreloadSceneCoroutine(ChallengeMission mission, System.Action onFinished = null, System.Action onError = null)
    {
        PreloadingScene = true;

        // asset bundle name = mission prefab name without spaces, case insensitive
		if (!AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
        {
            lastBundleDownloaded = mission.name.ToLower();
			AssetBundleManager.PreLoadAssetBundle(mission.SceneName.ToLower());
    		yield return new WaitForSeconds(0.1f);

            // Waits frame by frame until AssetBundleManager reports no download in progress.
            while (AssetBundleManager.CheckProgress() > -1f)
            {
                yield return null;
            }
    	}
    	
    	// This is checked even when the bundle was already cached, so a recorded download error
    	// still routes to onError.
    	string error = AssetBundleManager.GetDownloadError(mission.SceneName.ToLower());
    	if (!string.IsNullOrEmpty(error))
        {
            DDebug.LogError("Something whent wrong when trying to download bundle (" + mission.SceneName.ToLower() + ") : " + error, LogTags.assetBundles);
            Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.ERROR, error);

			if (onError != null)
            {
				onError();
			}

            PreloadingScene = false;
            yield break;
        }
        
        // A bundle that finished without an error but is still not cached also counts as a
        // failure.
        if (!AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
        {
			DDebug.LogError("Something whent wrong when trying to download bundle (" + mission.SceneName.ToLower() + ") : ", LogTags.assetBundles);

			if (onError != null)
            {
                onError();
            }

            PreloadingScene = false;
            yield break;
        }

		if (onFinished != null)
        {
			onFinished();
		}
		PreloadingScene = false;
	}

    private IEnumerator CheckProgress()
    {
        float lastProgress = -1f;
        while (LogProgress)
        {
            float progress = AssetBundleManager.CheckProgress();
            
            // Logs only when the value changes, polling every LogDelay seconds of scaled game
            // time.
            if (progress != lastProgress)
            {
                DDebug.Log("Bundle download progress: " + progress, LogTags.assetBundles);
            }
			
            lastProgress = progress;

			yield return new WaitForSeconds(LogDelay);
		}
	}

	private static IEnumerator DisposeWWWAfterIsDone(WWW www)
    {
		// Dispose is called only once the request reports done.
		while (www.isDone == false)
        {
			yield return null;
		}
		www.Dispose();
	}
}
