/*
 * Debug screen whose buttons toggle the banner and show interstitial or rewarded ads through
 * AdsManager.Instance. Each frame it enables the ad buttons only while that ad type is ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsTest : MonoBehaviour
{

    public Button bannerButton;
    public Button interstitialButton;
    public Button rewardedButton;


    /// <summary>
    /// Toggles from WantsBanner, the last requested state, not whether a banner is on screen.
    /// </summary>
    public void ToggleBanner()
    {
        if (AdsManager.Instance.WantsBanner)
        {
            AdsManager.Instance.HideBanner();
        }
        else
        {
            AdsManager.Instance.ShowBanner();
        }
    }

    public void ShowInterstitial()
    {
        AdsManager.Instance.ShowInterstitial();
    }

    public void ShowRewarded()
    {
        AdsManager.Instance.ShowRewarded();
    }

    // Update is called once per frame
    void Update()
    {
        this.bannerButton.interactable = true;
        this.interstitialButton.interactable = AdsManager.Instance.IsInterstitialReady;
        this.rewardedButton.interactable = AdsManager.Instance.IsRewardedReady;
    }

    public void ShowTestSuite()
    {
        Debug.LogWarning("MEDIATION TEST SUITE WILL NOT BE SHOWN: That has been removed from project.");
    }
}
