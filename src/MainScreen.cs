/*
 * When enabled, records the active scene name and requests an engagement at the "mainScreenDP"
 * decision point. A response is processed only if that scene is still current and the params are
 * non-null, with TryToShowInterstitialAd passed along as the callback. A failure in the same scene
 * tries the ad straight away.
 */
using UnityEngine;
using UnityHelpers;

public class MainScreen : MonoBehaviour {

    string _currentSceneName = string.Empty;

    int currTestIndex = 0;

    void Start()
    {
    }

    public void OnEnable()
    {
        _currentSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        RequestDeltaEngagements("mainScreenDP", OnDeltaEngagementComplete, onDeltaEngagementFailed);
    }

    void RunEngagementTests()
    {
    }

    void OnTestPopupClosed(string popupName)
    {
        currTestIndex++;
        EvtBase<EvtDelegate<string>>.Unregister("GameAnalytics.PopupClosed", OnTestPopupClosed);
        RunEngagementTests();
    }

    void RequestDeltaEngagements(string decisionPoint, System.Action<DeltaEngageParams, DeltaDNA.Engagement> onComplete, System.Action<System.Exception> onFailed)
    {
        // When analytics is unavailable the request is skipped, so neither callback runs and no ad
        // is tried from here.
        if (!GameAnalytics.IsAvailable())
            return;

        if(MonoSingleton<GameAnalytics>.instance)
            MonoSingleton<GameAnalytics>.instance.RequestEngagement(new DeltaDNA.Engagement(decisionPoint), onComplete, onFailed);
    }

    void onDeltaEngagementFailed(System.Exception exception)
    {
        // The scene check keeps a late reply from acting after the player has left this scene.
        if(UnityHelpers.SceneHelpers.IsCurrentScene(_currentSceneName))
            TryToShowInterstitialAd();;
    }

    void OnDeltaEngagementComplete(DeltaEngageParams engageParams, DeltaDNA.Engagement engagement)
    {

        if(UnityHelpers.SceneHelpers.IsCurrentScene(_currentSceneName) && engageParams != null)
            MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(engageParams, TryToShowInterstitialAd);
    }

    void TryToShowInterstitialAd()
    {
        // Show is called on whichever AdvertPopup GetPopup hands to this delegate.
        PopupLoader.PopupDelegate<AdvertPopup> chb = (advert) => {
            advert.Show(Adverts.Type.interstitial, "YOUR_INTERSTITIAL_AD_UNIT_ID");
        };
        PopupLoader.Instance.GetPopup<AdvertPopup>(chb);
    }
}
