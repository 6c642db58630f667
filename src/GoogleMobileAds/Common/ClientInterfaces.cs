/*
 * Client contracts for ad loading and display: an ad loader, a custom native template accessor, an
 * interstitial and a native express view. The interstitial and native express clients share the
 * same five lifecycle events. Each is created with an ad unit id, loaded with an AdRequest, then
 * shown and destroyed. Load failures arrive through the OnAdFailedToLoad event rather than as
 * return values.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    public interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;
        void LoadAd(AdRequest request);
    }

    public interface ICustomNativeTemplateClient
    {
        string GetTemplateId();
        /// <summary>
        /// Returns the raw bytes of the named image asset; the names to ask for come from
        /// GetAvailableAssetNames.
        /// </summary>
        byte[] GetImageByteArray(string key);
        List<string> GetAvailableAssetNames();
        string GetText(string key);
        void PerformClick(string assetName);
        void RecordImpression();
    }

    public interface IInterstitialClient
    {
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;
        void CreateInterstitialAd(string adUnitId);
        void LoadAd(AdRequest request);
        /// <summary>
        /// The only synchronous readiness check; the loaded state is otherwise signalled by
        /// OnAdLoaded.
        /// </summary>
        bool IsLoaded();
        void ShowInterstitial();
        void DestroyInterstitial();
    }

    public interface INativeExpressAdClient
    {
        event EventHandler<EventArgs> OnAdLoaded;
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);
        /// <summary>
        /// An overload that places the view at pixel coordinates x and y instead of a preset
        /// AdPosition.
        /// </summary>
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, int x, int y);
        void LoadAd(AdRequest request);
        void ShowNativeExpressAdView();
        void HideNativeExpressAdView();
        void DestroyNativeExpressAdView();
    }
}
