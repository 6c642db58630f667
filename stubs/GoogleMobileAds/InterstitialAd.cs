// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.InterstitialAd): a request loads at once; Show (printed to the log) raises opening then closed.
using System;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        private bool loaded;
        private bool destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
        }

        /// <summary>No network here: every request is answered at once with a loaded ad.</summary>
        public void LoadAd(AdRequest request)
        {
            if (destroyed)
            {
                return;
            }
            loaded = true;
            EventHandler<EventArgs> handler = OnAdLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool IsLoaded()
        {
            return loaded && !destroyed;
        }

        /// <summary>Shows a loaded ad (it is used up) and raises opening, then closed. Does nothing when not loaded.</summary>
        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }
            loaded = false;
            UnityEngine.Debug.Log("[GoogleMobileAds] InterstitialAd.Show");
            EventHandler<EventArgs> opening = OnAdOpening;
            if (opening != null)
            {
                opening(this, EventArgs.Empty);
            }
            EventHandler<EventArgs> closed = OnAdClosed;
            if (closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }

        public void Destroy()
        {
            loaded = false;
            destroyed = true;
        }
    }
}
