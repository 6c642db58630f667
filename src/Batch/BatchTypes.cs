/*
 * Declares the callback delegates and enums for the Batch namespace: interstitial readiness, code
 * and URL redemption, restore outcomes, failure reasons and notification kinds. A failed
 * redemption reports both a FailReason and a CodeErrorInfo, while a successful one carries an
 * Offer. Two ad delegates and the AdsError enum are marked obsolete.
 */
using System;
using System.Collections.Generic;

namespace Batch
{
    [Obsolete("Use InterstitialReadyHandler")]
    public delegate void AdAvailableForPlacementHandler(string placement);

    [Obsolete("Batch Ads has been discontinued")]
    public enum AdsError
    {
        NETWORK_ERROR = 0,
        NO_AD_AVAILABLE = 1,
        UNKNOWN_PLACEMENT = 2,
        UNEXPECTED_ERROR = 3
    }

    /// <summary>
    /// Each value is a distinct power of two, so kinds can be combined bitwise. For example, Sound
    /// | Vibrate | Lights gives 7, and None (0) sets no flag.
    /// </summary>
    public enum AndroidNotificationType
    {
        None = 0,
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        Alert = 8
    }

    public enum CodeErrorInfoType
    {
        OFFER_PAUSED = 0,
        OFFER_ALREADY_ACQUIRED = 1,
        ALREADY_CONSUMED = 2,
        OFFER_CAPPED = 3,
        OFFER_EXPIRED = 4,
        UNKNOWN_CODE = 5,
        MISSING_CONDITIONS = 6,
        OFFER_UNSUPPORTED = 7,
        OFFER_NOT_STARTED = 8,
        USER_NOT_TARGETED = 9,
        SERVER_ERROR = 10
    }

    public enum FailReason
    {
        NETWORK_ERROR = 0,
        INVALID_API_KEY = 1,
        DEACTIVATED_API_KEY = 2,
        INVALID_CODE = 3,
        UNEXPECTED_ERROR = 4,
        MISMATCH_CONDITIONS = 5
    }

    [Obsolete("Use FailedToLoadInterstitialForPlacementHandler")]
    public delegate void FailedToLoadAdForPlacementHandler(string placement);

    public delegate void FailedToLoadInterstitialHandler(string placement);

    /// <summary>
    /// Uses the same power-of-two layout as the Android enum, with Badge in place of Vibrate and
    /// Lights; Badge | Alert gives 5.
    /// </summary>
    public enum IOSNotificationType
    {
        None = 0,
        Badge = 1,
        Sound = 2,
        Alert = 4
    }

    public delegate void InterstitialReadyHandler(string placement);
    public delegate void RedeemAutomaticOfferHandler(Offer offer);
    public delegate void RedeemCodeFailedHandler(string code, FailReason reason, CodeErrorInfo infos);
    public delegate void RedeemCodeSuccessHandler(string code, Offer offer);
    public delegate void RedeemURLCodeFoundHandler(string code);
    public delegate void RedeemURLFailedHandler(string code, FailReason reason, CodeErrorInfo infos);
    public delegate void RedeemURLSuccessHandler(string code, Offer offer);
    public delegate void RestoreFailedHandler(FailReason reason);
    public delegate void RestoreSuccessHandler(List<Feature> features);
}
