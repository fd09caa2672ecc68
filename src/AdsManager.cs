/*
 * Persistent singleton that runs banner, interstitial and rewarded ads through the MoPub Android
 * plugin. Awake keeps the first instance across scenes and initializes the SDK with the Android
 * config. Once the SDK reports ready, it hooks the load, fail and close events and requests each
 * format. Failed loads retry after secondsToRetry via Invoke by method name. Interstitials are
 * throttled by minInterstitialInterval, counted from the last interstitial or rewarded show.
 * Completion callbacks for shown ads are stored in fields and invoked once from the matching event
 * handler.
 */
using System;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms.Impl;

public class AdsManager : MonoBehaviour
{

    public static AdsManager Instance;

    /// <summary>
    /// Last requested banner visibility; OnBannerLoad hides a freshly loaded banner when this is
    /// false.
    /// </summary>
    [Header("Banner ad")]
    [SerializeField] private bool wantsBanner = true;


    [Header("Interstitial ad")]
    public int minInterstitialInterval= 60;

    [Header("Android Config")]
    public AdsConfig androidConfig;
    [Header("iOS Config")]
    public AdsConfig iosConfig;

    [Header("General config")]
    public float secondsToRetry = 10f;

    public bool WantsBanner
    {
        get => wantsBanner;
    }

    /// <summary>
    /// Assigned only in Awake when ads are not force-disabled; otherwise it stays null.
    /// </summary>
    private AdsConfig _config;
    public AdsConfig Config 
    {
        get => _config;
    }

    private bool _isBannerLoaded = false;



    private System.Action _interstitialCompletion;
    private System.Action<bool> _rewardedCompletion;

    private bool showingInterstitial = false;
    private bool showingRewarded = false;
    private DateTime lastInterstitialDate;
    private bool _interstitialReady;

    public bool IsShowingInterstitial => showingInterstitial;

    public bool forceDisableAds = false;

    public bool CanShowBanner => true;

    public bool IsInterstitialReady => _interstitialReady;
    /// <summary>
    /// The &amp;&amp; short-circuits, so Config is not read when ads are force-disabled.
    /// </summary>
    public bool IsRewardedReady => !forceDisableAds && MoPubAndroid.HasRewardedVideo(Config.RewardedId);

    public Action onBannerShow;
    public Action onBannerHide;

    /// <summary>
    /// The scene game uses BannerInGame, the scenes Kits, Settings and Intro use BannerInMenu, and
    /// any other scene hides the banner; for example, Settings with BannerInMenu false hides it.
    /// </summary>
    public void CheckWantsBanner()
    {
        string sceneName = SceneManager.GetActiveScene().name;

        bool wantsBanner = (GameConfiguration.BannerInGame && sceneName == "game") ||
            (GameConfiguration.BannerInMenu && (sceneName == "Kits" || sceneName == "Settings" || sceneName == "Intro"));

        if(wantsBanner)
        {
            Instance.ShowBanner();
        }
        else
        {
            Instance.HideBanner();
        }
    }

    /// <summary>
    /// A duplicate re-applies banner visibility through the first instance for the new scene, then
    /// destroys itself.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            CheckWantsBanner();
            Destroy(this.gameObject);
            return;
        }


        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Starting the clock here blocks interstitials for minInterstitialInterval after launch.
        ResetInterstitialTime();

        if (forceDisableAds)
            return;

        // The Android config is used unconditionally, and SDK initialization takes the banner id
        // as its ad unit.
        _config = androidConfig;
        MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
        {
            AdUnitId = _config.BannerId,
            LogLevel = SuperTiles.IsDebug ? MoPubBase.LogLevel.Debug : MoPubBase.LogLevel.None,

        });
        MoPubManager.OnSdkInitializedEvent += OnSdkInitialized;
    }

    void OnSubscriptionUpdate(bool subscribed)
    {
        if(subscribed)
        {
            HideBanner();
        }
    }

    void OnSdkInitialized(string x)
    {
        Debug.Log("AD: SDK Initialized.");
        SetupBanner();
        SetupInterstitial();
        SetupRewarded();
    }

    public void ShowBanner()
    {
        Debug.Log("SHOW BANNER");

        if (forceDisableAds)
            return;

        wantsBanner = true;

        // Cancels any pending delayed ShowBanner or HideBanner call so it cannot undo this one.
        CancelInvoke("ShowBanner");
        CancelInvoke("HideBanner");

        Debug.Log("AD: Show banner.");
        MoPubAndroid.ShowBanner(Config.BannerId, true);
    }

    public void HideBanner()
    {
        Debug.Log("HIDE BANNER");

        wantsBanner = false;

        CancelInvoke("ShowBanner");
        CancelInvoke("HideBanner");

        Debug.Log("AD: Hide banner.");
        // The flag is cleared and onBannerHide fires even when ads are force-disabled; only the
        // plugin call is skipped.
        if (!forceDisableAds)
            MoPubAndroid.ShowBanner(Config.BannerId, false);

        onBannerHide?.Invoke();
    }

    /// <summary>
    /// Ensures completion runs once: later from OnInterstitialDismiss if the ad shows, otherwise
    /// right away.
    /// </summary>
    public void TryToShowInterstitial(Action completion = null)
    {
        //if not show
        if(ShowInterstitial(completion))
            return;

        //then invoke completion
        completion?.Invoke();
    }

    /// <summary>
    /// Returns false without storing completion if the interval has not passed or nothing is
    /// loaded; with the default 60, a call 45 seconds after the last show returns false. On success
    /// the ad is marked used, so a new load must arrive before the next show.
    /// </summary>
    public bool ShowInterstitial(Action completion = null, bool validateInterval = true)
    {
        if (validateInterval && (DateTime.Now - lastInterstitialDate).TotalSeconds < minInterstitialInterval)
            return false;

        if (!IsInterstitialReady)
        {
            return false;
        }

        Debug.Log("AD: Show interstitial.");
        showingInterstitial = true;
        _interstitialReady = false;
        _interstitialCompletion = completion;
        ResetInterstitialTime();

        Analytics.ShowInterstitial();

        MoPubAndroid.ShowInterstitialAd(_config.InterstitialId);
        return true;
    }


    public void ResetInterstitialTime()
    {
        lastInterstitialDate = DateTime.Now;
    }

    public bool ShowRewarded(Action<bool> completion = null)
    {
        if (forceDisableAds || !IsRewardedReady)
            return false;

        // A rewarded show also restarts the interstitial interval, keeping an interstitial from
        // following right after it.
        ResetInterstitialTime();

        showingRewarded = true;
        _rewardedCompletion = completion;
        Analytics.ShowRewarded();
        Debug.Log("AD: Show rewarded.");
        MoPubAndroid.ShowRewardedVideo(_config.RewardedId);
        return true;
    }

    #region Banner

    /// <summary>
    /// Runs after SDK init: registers the unit, hooks load and fail events, creates a bottom-center
    /// banner, then applies the scene's visibility.
    /// </summary>
    private void SetupBanner()
    {
        MoPubAndroid.LoadBannerPluginsForAdUnits(new string[] { Config.BannerId });
        MoPubManager.OnAdLoadedEvent += OnBannerLoad;
        MoPubManager.OnAdFailedEvent += OnBannerFailed;

        MoPubAndroid.CreateBanner(_config.BannerId, MoPubBase.AdPosition.BottomCenter);

        CheckWantsBanner();
    }

    /// <summary>
    /// The banner is shown and onBannerShow fires first; if visibility was turned off meanwhile,
    /// HideBanner then hides it and fires onBannerHide.
    /// </summary>
    private void OnBannerLoad(string id, float height)
    {
        Debug.Log("AD: Banner loaded.");
        _isBannerLoaded = true;
        MoPubAndroid.ShowBanner(Config.BannerId, true);
        onBannerShow?.Invoke();

        if (!wantsBanner)
            HideBanner();

    }

    private void OnBannerFailed(string id, string error)
    {
        Debug.Log($"AD: Banner failed: {error}");
        _isBannerLoaded = false;
        // Invoke finds CreateBanner by name, so renaming that method silently stops the retries.
        Invoke("CreateBanner",this.secondsToRetry);
    }

    private void CreateBanner()
    {
        MoPubAndroid.CreateBanner(_config.BannerId, MoPubBase.AdPosition.BottomCenter);
    }

    #endregion

    #region Interstitial

    private void SetupInterstitial()
    {
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(new string[] { Config.InterstitialId });
        MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoad;
        MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailed;
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismiss;

        PrepareInterstitial();
    }

    /// <summary>
    /// The completion is cleared after its call so it runs at most once, and the next interstitial
    /// is requested.
    /// </summary>
    private void OnInterstitialDismiss(string id)
    {
        Debug.Log("AD: Interstitial dismiss.");
        showingInterstitial = false;
        if (_interstitialCompletion != null)
        {
            _interstitialCompletion.Invoke();
            _interstitialCompletion = null;
        }
        PrepareInterstitial();
    }

    private void OnInterstitialLoad(string id)
    {
        Debug.Log("AD: Interstitial loaded.");
        _interstitialReady = true;
    }

    private void OnInterstitialFailed(string id, string error)
    {
        Debug.Log($"AD: Interstitial failed: {error}");
        _interstitialReady = false;
        Invoke("PrepareInterstitial", secondsToRetry);
    }

    private void PrepareInterstitial()
    {
        Debug.Log("AD: Prepare interstitial.");
        MoPubAndroid.RequestInterstitialAd(Config.InterstitialId);
    }
    #endregion

    #region Rewarded
    private void PrepareRewarded()
    {
        Debug.Log("AD: Prepare rewarded.");
        MoPubAndroid.RequestRewardedVideo(Config.RewardedId);
    }

    private void SetupRewarded()
    {
        MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(new string[] { Config.RewardedId });
        MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedLoad;
        MoPubManager.OnRewardedVideoFailedEvent += OnRewardedFailed;
        MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedFailedToPlay;
        MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedReceiveReward;
        MoPubManager.OnRewardedVideoClosedEvent += OnRewardedClosed;

        PrepareRewarded();
    }

    /// <summary>
    /// Reports false only if the reward handler has not already used the completion, since that
    /// handler nulls it after passing true.
    /// </summary>
    private void OnRewardedClosed(string id)
    {
        showingRewarded = false;
        if (_rewardedCompletion != null)
        {
            _rewardedCompletion.Invoke(false);
            _rewardedCompletion = null;
        }
        PrepareRewarded();
    }

    /// <summary>
    /// Only logs; IsRewardedReady asks the plugin directly rather than tracking a flag.
    /// </summary>
    private void OnRewardedLoad(string id)
    {
        Debug.Log("AD: Rewarded loaded.");
    }

    private void OnRewardedFailed(string id, string error)
    {
        Debug.Log($"AD: Rewarded failed: {error}");
        Invoke("PrepareRewarded",secondsToRetry);
    }

    private void OnRewardedFailedToPlay(string id, string error)
    {
        Debug.Log($"AD: Rewarded failed to play: {error}");
        showingRewarded = false;
        _rewardedCompletion?.Invoke(false);
        _rewardedCompletion = null;
        PrepareRewarded();
    }

    /// <summary>
    /// price and amount are ignored; the completion just receives true.
    /// </summary>
    private void OnRewardedReceiveReward(string id, string price, float amount)
    {
        Debug.Log("AD: Rewarded receive reward.");

        if (_rewardedCompletion != null)
        {
            _rewardedCompletion.Invoke(true);
            _rewardedCompletion = null;
        }

        PrepareRewarded();
    }
    #endregion
}
