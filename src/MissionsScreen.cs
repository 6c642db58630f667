/*
 * When enabled, asks the analytics service for the mission-map engagement. Both the success path
 * and the failure path lead to TryToShowInterstitialAd, but only if the scene that was active at
 * request time is still current.
 */
using UnityEngine;
using UnityHelpers;
using UnityEngine.SceneManagement;

public class MissionsScreen : MonoBehaviour{

    private string _currentSceneName = string.Empty;

    public void OnEnable()
    {
        RequestDeltaEngagements();
    }

    private void RequestDeltaEngagements()
    {
        // Without an analytics instance no request is made and neither callback ever runs.
        if(GameAnalytics.instance)
        {
            // The scene name is stored before the request so that callbacks arriving after a scene
            // change are ignored.
            _currentSceneName = SceneManager.GetActiveScene().name;
            GameAnalytics.instance.RequestEngagement(new DeltaDNA.Engagement("missionMapDP"), OnDeltaEngagementComplete, onDeltaEngagementFailed);
        }
    }

    private void onDeltaEngagementFailed(System.Exception exception)
    {
        if(SceneHelpers.IsCurrentScene(_currentSceneName))
        {
            TryToShowInterstitialAd();
        }
    }

    private void OnDeltaEngagementComplete(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement) 
    {
        if(SceneHelpers.IsCurrentScene(_currentSceneName))
        {
            // TryToShowInterstitialAd is passed as the continuation that runs after the response
            // is processed.
            GameAnalytics.instance.ProcessEngageResponse(engageParams, TryToShowInterstitialAd);
        }
    }

    private void TryToShowInterstitialAd()
    {
    }
}
