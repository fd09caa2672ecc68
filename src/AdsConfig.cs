/*
 * Serializable set of banner, interstitial and rewarded ad unit ids, one per platform in
 * AdsManager.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AdsConfig
{
    public string BannerId = string.Empty;
    public string InterstitialId = string.Empty;
    public string RewardedId = string.Empty;
}
