/*
 * Shows a splash scene whose progress bar is faked from 0 to 0.6 while bundle downloads
 * initialize, after which the real preloader is started. Loading start and completion are reported
 * as analytics strings. Start then waits until the intro animation event or a timeout sets
 * _introFinished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniSplashSceneController : MonoBehaviour {
    [SerializeField] private SceneProgressBarPreloader sceneProgressBarPreloader;
    [SerializeField] private bool _introFinished;
    private Coroutine _introFinishedCor;

    private void Awake() {
        // Loading is started from FakeProgressBar, so the preloader must not start it itself.
        sceneProgressBarPreloader.loadOnStart = false;
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
        EvtBase<EvtDelegate>.Register("EventsCaller.ANIM_FINISHED", onIntroAnimFinished);
    }

    private IEnumerator Start() {
        StartCoroutine(FakeProgressBar(0.6f, 0.02f));

        // FakeProgressBar runs alongside this wait, so the bar moves while bundles initialize.
        yield return StartCoroutine(BundleDownloadManager.Instance.Initialize());

		// Whichever comes first, the intro animation event or the 3.5 s timeout, ends the wait;
		// the timeout coroutine is stopped afterwards.
		_introFinishedCor = StartCoroutine(FinishIntroOnTimeout());
        while(!_introFinished) {
            yield return new WaitForEndOfFrame();
        }
        StopCoroutine(_introFinishedCor);
	}

    private IEnumerator FakeProgressBar(float toValue, float leap) {
        sceneProgressBarPreloader.progressBar.value = 0f;
        // With toValue 0.6 and leap 0.02, the bar climbs for about 25 frames to 0.5, then snaps to
        // 0.6 before real loading begins.
        while(sceneProgressBarPreloader.progressBar.value < toValue - 0.1f) {
            sceneProgressBarPreloader.progressBar.value += leap;
            yield return new WaitForEndOfFrame();
        }
        sceneProgressBarPreloader.progressBar.value = toValue;
        sceneProgressBarPreloader.Initialize();
        sceneProgressBarPreloader.StartLoading();
    }
	
    private IEnumerator FinishIntroOnTimeout() {
        yield return new WaitForSeconds(3.5f);
        _introFinished = true;
    }

    private void onSceneLoadingComplete() {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "splashSceneActivated");
        RemoveListeners();
    }

    private void onSceneLoadingStart() {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "startLevelLoadingFirstHalf");
    }

    public void onIntroAnimFinished() {
        _introFinished = true;
    }

    private void RemoveListeners() {
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
    }

    public void OnDestroy() {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "leavingMiniSplashScene");
        RemoveListeners();
        if(_introFinishedCor != null) StopCoroutine(_introFinishedCor);
    }
}
