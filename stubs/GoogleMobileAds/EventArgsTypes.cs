// Stand-in for Google Mobile Ads (GoogleMobileAds.Api event argument classes): plain values.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>Named by the game's IAdLoaderClient; nothing here raises it.</summary>
    public class CustomNativeEventArgs : EventArgs
    {
    }
}
