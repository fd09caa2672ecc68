// Stands in for the MoPub ads SDK (MoPubAndroid, MoPubBase, MoPubManager events): an ad service whose answers come on a
// later frame. An empty ad unit id fails to load, any other loads; a shown interstitial is dismissed; a shown rewarded
// video grants its reward and closes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoPubBase
{
	public enum LogLevel { Debug, None }
	public enum AdPosition { BottomCenter }

	public class SdkConfiguration
	{
		public string AdUnitId;
		public LogLevel LogLevel;
	}
}

/// <summary>The SDK's event hub (plain static delegates here, raised by MoPubAndroid).</summary>
public static class MoPubManager
{
	public static Action<string> OnSdkInitializedEvent;
	public static Action<string, float> OnAdLoadedEvent;
	public static Action<string, string> OnAdFailedEvent;
	public static Action<string> OnInterstitialLoadedEvent;
	public static Action<string, string> OnInterstitialFailedEvent;
	public static Action<string> OnInterstitialDismissedEvent;
	public static Action<string> OnRewardedVideoLoadedEvent;
	public static Action<string, string> OnRewardedVideoFailedEvent;
	public static Action<string, string> OnRewardedVideoFailedToPlayEvent;
	public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static Action<string> OnRewardedVideoClosedEvent;
}

public class MoPubAndroid : MoPubBase
{
	const string NoFill = "No ad unit id";
	static readonly HashSet<string> banners = new HashSet<string>(), interstitials = new HashSet<string>(), rewarded = new HashSet<string>();

	/// <summary>The stand-in's own: whether a loaded banner is on screen now.</summary>
	public static bool BannerShown { get; private set; }

	public static void InitializeSdk(SdkConfiguration configuration)
	{
		foreach (var f in typeof(MoPubManager).GetFields()) f.SetValue(null, null); // a new SDK session: handlers of an earlier run are dropped
		banners.Clear(); interstitials.Clear(); rewarded.Clear();
		BannerShown = false;
		Debug.Log("MoPub: initialize SDK");
		Engine.NextFrame(() => MoPubManager.OnSdkInitializedEvent?.Invoke(configuration.AdUnitId));
	}

	public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) { }
	public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }
	public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }

	public static void CreateBanner(string adUnitId, AdPosition position)
	{
		Engine.NextFrame(() =>
		{
			if (string.IsNullOrEmpty(adUnitId)) { MoPubManager.OnAdFailedEvent?.Invoke(adUnitId, NoFill); return; }
			banners.Add(adUnitId);
			BannerShown = true;
			MoPubManager.OnAdLoadedEvent?.Invoke(adUnitId, 50f);
		});
	}

	public static void ShowBanner(string adUnitId, bool shouldShow)
	{
		BannerShown = shouldShow && banners.Contains(adUnitId ?? "");
		Debug.Log("MoPub: banner " + (BannerShown ? "shown" : "hidden"));
	}

	public static void RequestInterstitialAd(string adUnitId)
	{
		Engine.NextFrame(() =>
		{
			if (string.IsNullOrEmpty(adUnitId)) { MoPubManager.OnInterstitialFailedEvent?.Invoke(adUnitId, NoFill); return; }
			interstitials.Add(adUnitId);
			MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId);
		});
	}

	public static void ShowInterstitialAd(string adUnitId)
	{
		if (!interstitials.Remove(adUnitId ?? "")) return;
		Debug.Log("MoPub: interstitial shown");
		Engine.NextFrame(() => MoPubManager.OnInterstitialDismissedEvent?.Invoke(adUnitId));
	}

	public static void RequestRewardedVideo(string adUnitId)
	{
		Engine.NextFrame(() =>
		{
			if (string.IsNullOrEmpty(adUnitId)) { MoPubManager.OnRewardedVideoFailedEvent?.Invoke(adUnitId, NoFill); return; }
			rewarded.Add(adUnitId);
			MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId);
		});
	}

	public static bool HasRewardedVideo(string adUnitId) { return rewarded.Contains(adUnitId ?? ""); }

	public static void ShowRewardedVideo(string adUnitId)
	{
		if (!rewarded.Remove(adUnitId ?? "")) { Engine.NextFrame(() => MoPubManager.OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, "No video loaded")); return; }
		Debug.Log("MoPub: rewarded video shown");
		Engine.NextFrame(() => { MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "reward", 1f); MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId); });
	}
}
