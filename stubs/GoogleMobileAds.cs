// Stand-in for the Google Mobile Ads SDK (an ad service, not rebuilt): an ad loads at once, "shows" by
// printing a line, and the player closes it at once.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static bool pauseOnBackground;
        public static void Initialize(string appId) => Console.WriteLine("[Ads] initialised for " + appId);
        public static void SetiOSAppPauseOnBackground(bool pause) => pauseOnBackground = pause;
    }

    public class AdFailedToLoadEventArgs : EventArgs { public string Message; }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public Builder AddKeyword(string keyword) => this;
            public Builder TagForChildDirectedTreatment(bool childDirected) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        string unitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string unitId) { this.unitId = unitId; }
        public bool IsLoaded() => loaded;
        public void Destroy() => loaded = false;

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        // An ad shows once: it is used after the player closes it.
        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Console.WriteLine("[Ads] interstitial " + unitId + " shows");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
