using System.Collections;
using AssetBundles;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the mission scenes and the main menu. A scene whose asset bundle (its lower-cased name)
/// is cached comes from the bundle, any other from the build. One load runs at a time.
/// </summary>
public class SceneLoader : UnityHelpers.MonoSingleton<SceneLoader>
{
	public const string MAIN_MENU_SCENE = "MainMenu";

	private Coroutine _loadingCoroutine;

	public static SceneLoader Instance { get { return instance; } }

	public bool IsLoading { get { return _loadingCoroutine != null; } }

	public override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void LoadScene(string sceneName)
	{
		if (string.IsNullOrEmpty(sceneName))
		{
			DDebug.LogError("SceneLoader asked to load a scene without a name", LogTags.defaultTag);
			return;
		}
		if (_loadingCoroutine != null)
		{
			DDebug.LogWarning("SceneLoader is already loading a scene, " + sceneName + " ignored", LogTags.defaultTag);
			return;
		}
		_loadingCoroutine = StartCoroutine(LoadSceneCoroutine(sceneName));
	}

	/// <summary>
	/// Loads the main menu, which opens with the given view (UIMap's default view). Coming back
	/// from a mission (resumeTime) the game clock, which a pause or a slow motion may have
	/// stopped, runs at normal speed again.
	/// </summary>
	public void LoadMainMenu(string view, bool resumeTime = false)
	{
		if (!string.IsNullOrEmpty(view))
		{
			UIMap.defaultView = view;
		}
		if (resumeTime)
		{
			Time.timeScale = 1f;
		}
		LoadScene(MAIN_MENU_SCENE);
	}

	private IEnumerator LoadSceneCoroutine(string sceneName)
	{
		string bundleName = sceneName.ToLower();
		float startTime = Time.realtimeSinceStartup;

		AssetBundleLoadOperation bundleOperation = null;
		if (AssetBundleManager.IsBundleCached(bundleName))
		{
			bundleOperation = AssetBundleManager.LoadLevelAsync(bundleName, sceneName, false);
		}

		if (bundleOperation != null)
		{
			yield return StartCoroutine(bundleOperation);
			Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.STATS, "Finished loading scene " + sceneName + " in " + (Time.realtimeSinceStartup - startTime) + " seconds");
		}
		else
		{
			yield return SceneManager.LoadSceneAsync(sceneName);
		}

		DDebug.Log("Scene " + sceneName + " loaded", LogTags.defaultTag);
		_loadingCoroutine = null;
	}
}
