/*
 * Fills a progress bar while the next scene loads and reports start and end through the event
 * system. StartLoading runs LoadLevelAsyncCoroutine, which first waits for BundleDownloadManager
 * to be initialized. In the tutorial case it sets up the current mission, replaces sceneName with
 * the mission's scene and hands off to SceneLoader through InitializeLevelAsync. Otherwise it
 * preloads the popup bundle and loads sceneName with SceneManager.LoadSceneAsync, while
 * UpdateProgress maps that operation's progress onto the bar. Both paths stop UpdateProgress and
 * then dispatch LOADING_COMPLETE.
 */
using System.Collections;
using static GameAnalytics;
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class SceneProgressBarPreloader : MonoBehaviour
{
	/// <summary>
	/// The values equal the literal strings dispatched in StartLoading and LoadLevelAsyncCoroutine,
	/// so listeners can register with these names.
	/// </summary>
	public struct Event
	{
		public const string START_LOADING = "SceneProgressBarPreloader.START_LOADING";
		public const string LOADING_COMPLETE = "SceneProgressBarPreloader.LOADING_COMPLETE";
	}

    [SerializeField]
    private UILabel version;

    [SerializeField]
    public UIProgressBar progressBar;

    [SerializeField]
    private string sceneName;

    [SerializeField]
	[Tooltip("progress bar is going to start from this value")]
	private float progressBarFromValue = 0.0f;

	[SerializeField]
	[Tooltip("progress bar is going to stop at this value when scene is loaded")]
	private float progressBarToValue = 1.0f;

	[Tooltip("should I start loading right on Start()?")]
	public bool loadOnStart =  false;

	/// <summary>
	/// Span of the bar that load progress is scaled to, set in StartLoading as to minus from; 0.2
	/// to 0.9 gives 0.7.
	/// </summary>
	private float _progressPercent;
	/// <summary>
	/// Set by StartLoading and never cleared, so a second StartLoading returns at once and
	/// Initialize stops resetting the bar.
	/// </summary>
	private bool _loadingStarted;
	
	private AsyncOperation _loadLevelOperation;
	private AssetBundleLoadOperation _bundleLoadLevelOperation;
	
	private Coroutine _updateProgressCor;
	private Coroutine _loadLevelAsyncCor;

    private ChallengeMission mission = null;
    private ChallengeMissionSet set = null;

    bool _useSceneLoader = false;

	/// <summary>
	/// Highest value UpdateProgress has shown, so the bar never moves backwards.
	/// </summary>
	private float _tempProgressBarValue = 0;

    public void Start()
    {
        version.text = "V. " + CurrentBundleVersion.version;
    }

	public void Initialize()
	{
		if (!_loadingStarted)
		{
			progressBar.value = progressBarFromValue;
		}

		if (this.loadOnStart)
		{
			this.StartLoading();
		}
	}

	public void StartLoading()
	{
		 if (_loadingStarted)  return;

		// make sure something always appears on the screen
		if (progressBarToValue <= progressBarFromValue)
		{
			// A range such as 0.5 to 0.5 would give a zero or negative span, so it falls back to
			// the full 0 to 1 bar.
			progressBarFromValue = 0f;
			progressBarToValue = 1f;
		}

		_progressPercent = progressBarToValue - progressBarFromValue;
		_loadingStarted = true;

		Evt.Dispatch("SceneProgressBarPreloader.START_LOADING");
		
		_loadLevelAsyncCor = StartCoroutine(LoadLevelAsyncCoroutine());
    }
	
	private IEnumerator LoadLevelAsyncCoroutine()
	{
		// Wait until the asset bundle manifest is done loading, since Initialize() requires this.
		yield return new WaitUntil(()=>
		{
			return BundleDownloadManager.Initialized;
		});

        // Load bundle
        if (!TutorialManager.TutorialPassed() && sceneName == "MainMenu" && TutorialManager.instance.CurrentMission != null)
        {
            // Reached when the tutorial is not passed, the target is MainMenu and a current
            // mission exists; the mission's scene is then loaded instead.
            mission = TutorialManager.instance.CurrentMission;
            set = TutorialManager.instance.tutorialSet;

            ChallengeMissionSlot.LastMissionPlayed = mission;
			//override the scene
			sceneName = mission.SceneName; 
			ChallengeBalance.instance.LoadChallenge(mission, set);

            if (ScoreManager.Instance != null)
            {
                ScoreManager.Instance.Reset();
            }

            // Save user preferences
            UserPreferences.SelectedCheckpointName = mission.CheckpointName;
            UserPreferences.ChallengeMissionLevelName = mission.SceneName;

            Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionSelected", mission);

            TutorialManager.instance.InitMachine();
            Evt.Dispatch("StartedLoadingMission");
			_useSceneLoader = true;
        }
        else
        {
			// Non-tutorial path: preload the popup bundle, wait half a second, then wait until
			// AssetBundleManager.CheckProgress() returns -1.
			AssetBundles.AssetBundleManager.PreLoadAssetBundle("popup-bundle");
			yield return new WaitForSeconds(0.5f);
			yield return new WaitUntil(()=> AssetBundleManager.CheckProgress() == -1);		
		}
		
		

        // Load scene
		if (_useSceneLoader)
		{
			// _loadLevelOperation is assigned only in the other branch, so here UpdateProgress
			// keeps waiting and InitializeLevelAsync moves the bar itself.
			_updateProgressCor = StartCoroutine(UpdateProgress());
			yield return StartCoroutine(InitializeLevelAsync(sceneName, false));
		}
		else
		{
			_updateProgressCor = StartCoroutine(UpdateProgress());
			
			//if mission level got loaded without scene loader 
			_loadLevelOperation = SceneManager.LoadSceneAsync(sceneName);
			yield return _loadLevelOperation;
		}
        

		// UpdateProgress does not end by itself, so it is stopped before the completion event.
		StopCoroutine(_updateProgressCor);
		
		Evt.Dispatch("SceneProgressBarPreloader.LOADING_COMPLETE");
	}
	
	/// <summary>
	/// Shows from + progress * span each frame; with from 0.2 and span 0.7, progress 0.5 shows
	/// 0.55. The loop condition holds for all progress up to 1, so it runs until stopped.
	/// </summary>
	private IEnumerator UpdateProgress()
	{
		while (_loadLevelOperation == null)
		{
			yield return null;
		}

		while (_loadLevelOperation.progress <= 1)
		{
			progressBar.value = progressBarFromValue + _loadLevelOperation.progress * _progressPercent;

			if (_tempProgressBarValue <= progressBar.value) 
				_tempProgressBarValue = progressBar.value;
			else
				progressBar.value = _tempProgressBarValue;
			
			yield return null;
		}
	}
	
	public void OnDestroy()
	{
		if (_loadLevelAsyncCor != null)
		{
			StopCoroutine(_loadLevelAsyncCor);
		}

		if (_updateProgressCor != null)
		{
			StopCoroutine(_updateProgressCor);
		}
	}

	/// <summary>
	/// On the SceneLoader path the bar rises by 0.1 per frame until it reaches 1 (from 0.55 that
	/// takes five frames) before SceneLoader loads the level. Otherwise the level is loaded from a
	/// bundle named after its lowercased name, and the elapsed real time goes to analytics and the
	/// log.
	/// </summary>
	protected IEnumerator InitializeLevelAsync(string levelName, bool isAdditive)
	{
		if (_useSceneLoader)
		{
			while(progressBar.value < 1.0f)
			{
				progressBar.value+=0.1f;
				yield return new WaitForEndOfFrame();
			}
			if(mission != null) ChallengeMissionSlot.LastMissionPlayed = mission;
			SceneLoader.Instance.LoadScene(levelName);
		}
		else
		{
	        float startTime = Time.realtimeSinceStartup;
	        this._bundleLoadLevelOperation = AssetBundleManager.LoadLevelAsync(levelName.ToLower(), levelName, isAdditive);

	        // A null operation ends the coroutine without a timing report.
	        if (this._bundleLoadLevelOperation == null)
	        {
	            yield break;
	        }

	        yield return StartCoroutine(this._bundleLoadLevelOperation);

	        float elapsedTime = Time.realtimeSinceStartup - startTime;
	        Evt<BundleEvent, string>.Dispatch("GameAnalytics.Bundle", BundleEvent.STATS, "Finished loading scene " + levelName + " in " + elapsedTime + " seconds");

	        DDebug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds", LogTags.assetBundles);
		}

    }

}
