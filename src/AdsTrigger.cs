/*
 * Counts interstitial chances per placement id and tries an ad only every Nth time, where N comes
 * from GameConfiguration.GetIntConfig(id).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdsTrigger : MonoBehaviour
{
    private static AdsTrigger _instance;
    public static AdsTrigger Instance
    {
        get { return _instance ?? (_instance = CreateInstance()); }
    }

    public Dictionary<string, int> dictionary = new Dictionary<string, int>();

    private static AdsTrigger CreateInstance()
    {
        GameObject o = new GameObject("Ads Trigger");
        return o.AddComponent<AdsTrigger>();
    }

    /// <summary>
    /// Completion runs exactly once on every path. An N of 0 never shows an ad. With N set to 3,
    /// the third call resets the count and tries the ad, while the first two just run completion.
    /// With ads disabled, the count keeps growing instead.
    /// </summary>
    public void ShowInterstitial(string id, Action completion = null)
    {
        if (!dictionary.ContainsKey(id))
        {
            dictionary[id] = 0;
        }

        dictionary[id]++;

        int targetCount = GameConfiguration.GetIntConfig(id);
        if(targetCount == 0)
        {
            completion?.Invoke();
            return;
        }

        if (dictionary[id] >= targetCount && GameConfiguration.EnableAds)
        {
            dictionary[id] = 0;
            AdsManager.Instance.TryToShowInterstitial(completion);
        }
        else
        {
            completion?.Invoke();
        }
    }
}
