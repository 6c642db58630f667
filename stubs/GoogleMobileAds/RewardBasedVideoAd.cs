// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.RewardBasedVideoAd): one shared instance; a request loads at once; Show raises opening, started, rewarded, closed.
using System;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        private bool loaded;

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private RewardBasedVideoAd()
        {
        }

        /// <summary>No network here: every request is answered at once with a loaded video.</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = true;
            EventHandler<EventArgs> handler = OnAdLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        /// <summary>
        /// Plays a loaded video to its end (it is used up): opening, started, rewarded, closed.
        /// The reward's type and amount are set per ad unit on the ad server, unknown here: empty and 0.
        /// </summary>
        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Raise(OnAdOpening);
            Raise(OnAdStarted);
            EventHandler<Reward> rewarded = OnAdRewarded;
            if (rewarded != null)
            {
                Reward reward = new Reward();
                reward.Type = string.Empty;
                reward.Amount = 0;
                rewarded(this, reward);
            }
            Raise(OnAdClosed);
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
