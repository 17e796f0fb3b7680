/*
 * Keeps one persistent object that loads and shows interstitial ads through the Google Mobile Ads
 * SDK, with a timer that limits how often ads appear. Update adds frame time to ad_timer.
 * TriggerInterstitial shows an ad only when the game is not the paid version and the timer has
 * reached ad_time_period, and closing an ad resets the timer to zero. ShowInterstitial reads the
 * ad object created by RequestInterstitial, so a request has to come first, and DataController can
 * overwrite ad_time_period from remote settings through the static instance.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdmobController : MonoBehaviour
{
    private const string ANDROID_INTERSTITIAL_UNIT_ID = "ca-app-pub-0000000000000000/0000000000";
    private const string IOS_INTERSTITIAL_UNIT_ID = "ca-app-pub-0000000000000000/0000000000";
    /// <summary>
    /// Holds the current interstitial, which each RequestInterstitial call replaces with a new one.
    /// </summary>
    private InterstitialAd interstitial;

    /// <summary>
    /// Set by the first Awake to run; any later copy destroys its own object, so one controller
    /// survives scene loads.
    /// </summary>
    public static AdmobController instance;

    /// <summary>
    /// Seconds since startup or since the last closed ad, counted from frame time in Update.
    /// </summary>
    public float ad_timer;
    /// <summary>
    /// Minimum number of seconds between shown ads. It is 120 unless the inspector or remote
    /// settings set another value.
    /// </summary>
    public float ad_time_period = 120f;

    private void Awake()
    {
        if(instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Initialize the Google Mobile Ads SDK.
        MobileAds.SetiOSAppPauseOnBackground(true);
        MobileAds.Initialize(ANDROID_INTERSTITIAL_UNIT_ID);
    }

    void Update()
    {
        ad_timer += Time.deltaTime;
    }

    public void RequestInterstitial()
    {
        // The previous ad is destroyed while the field still refers to it; after the new
        // assignment, nothing would be left to destroy it with.
        if (interstitial != null)
        {
            interstitial.Destroy();
        }

        interstitial = new InterstitialAd(ANDROID_INTERSTITIAL_UNIT_ID);

        interstitial.OnAdLoaded += HandleInterstitialLoaded;
        interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;
        interstitial.OnAdOpening += HandleInterstitialOpened;
        interstitial.OnAdClosed += HandleInterstitialClosed;
        interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;
        // Loading is asynchronous, and HandleInterstitialLoaded or HandleInterstitialFailedToLoad
        // reports the outcome later.
        interstitial.LoadAd(this.CreateAdRequest());
    }

    // Returns an ad request with custom ad targeting.
    private AdRequest CreateAdRequest()
    {
        return new AdRequest.Builder()
                .AddTestDevice("TEST_DEVICE_ID")
                .AddKeyword("game")
                .TagForChildDirectedTreatment(false)
                .Build();
    }

    public void TriggerInterstitial()
    {
        // Paid players never see ads, whatever the timer says.
        if (DataController.data.paid_version)
        {
            Debug.Log("[MyLog] No ads will be shown. This is paid version.");
            return;
        }
            

        // With the default 120 s period, a call at ad_timer 90 only logs, while a call at 130
        // tries to show an ad.
        if (ad_timer >= ad_time_period)
        {
            ShowInterstitial();
        }
        else
        {
            Debug.Log("[MyLog] ad_timer < time_period");
        }
    }

    public void ShowInterstitial()
    {
        // If the ad has not loaded, nothing is shown and ad_timer is not reset, so the next
        // trigger tries again.
        if (interstitial.IsLoaded())
        {
            interstitial.Show();
        }
        else
        {
            Debug.Log("[MyLog] Interstitial is not ready yet");
        }
    }

    // Called when an ad request has successfully loaded.
    public void HandleInterstitialLoaded(object sender, System.EventArgs args)
    {
        Debug.Log("HandleInterstitialLoaded event received");
    }

    // Called when an ad request failed to load.
    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("HandleInterstitialFailedToLoad event received with message: "
                            + args.Message);
    }

    // Called when an ad is shown.
    public void HandleInterstitialOpened(object sender, System.EventArgs args)
    {
        Debug.Log("HandleInterstitialOpened event received");
    }

    // Called when the ad is closed.
    public void HandleInterstitialClosed(object sender, System.EventArgs args)
    {
        Debug.Log("HandleInterstitialClosed event received");
        // The reset happens on close, not on show, so the next period is counted from when the
        // player returns to the game.
        ad_timer = 0f;
    }

    // Called when the ad click caused the user to leave the application.
    public void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
    {
        Debug.Log("HandleInterstitialLeftApplication event received");
    }

    public float GetAdPeriod()
    {
        return ad_time_period;
    }
}
