/*
 * Checks AdsManager with per-test Android ad ids. An empty id loads nothing until a retry after
 * secondsToRetry, the banner follows the scene, interstitials respect a minimum interval, and with
 * ads forced off a scene's own manager does not survive. It also covers unlocking a kit through a
 * rewarded ad, and the remove-ads screen with its alternating feature animations and its links.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Screens
{
	public class AdsTests : ScreenTest
	{
		static AdsManager Ads(string banner, string interstitial, string rewarded)
		{
			var ads = Scene<AdsManager>(a => a.androidConfig = new AdsConfig { BannerId = banner, InterstitialId = interstitial, RewardedId = rewarded });
			// Three steps let the manager start loading before the test reads it.
			Engine.Step(3);
			return ads;
		}

		[Fact]
		public void BannerFollowsSettingsAndRetriesAndInterstitialWaitsItsInterval()
		{
			App();
			SceneManager.LoadScene("Kits");
			Engine.Step();
			var ads = Ads("", "interstitial", "rewarded");
			// With an empty banner id, no banner shows until a retry.
			Assert.False(MoPubAndroid.BannerShown);

			ads.androidConfig.BannerId = "banner"; // the ad network answers again
			Engine.RunFor(ads.secondsToRetry + 0.1f);
			Assert.True(MoPubAndroid.BannerShown);

			SceneManager.LoadScene("game");
			Engine.Step();
			Scene<AdsManager>(); // the scene's own, which hands over to the kept one
			// The game scene hides the banner.
			Assert.False(MoPubAndroid.BannerShown);

			int done = 0;
			for (int i = 0; i < 2; i++) AdsTrigger.Instance.ShowInterstitial("interstitial_game_end", () => done++);
			// The callback runs even when no ad is shown.
			Assert.Equal(2, done); // the second one is within the interval: no ad
			Assert.False(ads.IsShowingInterstitial);

			ads.minInterstitialInterval = 0;
			for (int i = 0; i < 2; i++) AdsTrigger.Instance.ShowInterstitial("interstitial_game_end", () => done++);
			// With no interval, one of the two calls shows an ad and runs its callback only after
			// a further step, while the other runs its callback at once.
			Assert.True(ads.IsShowingInterstitial);
			Assert.Equal(3, done);
			Engine.Step();
			Assert.Equal(4, done);
			Assert.Equal("show_interstitial", AppMetrica.Reported.Last().name);

			var panel = Scene<AdsTest>(); // the debug panel
			Engine.Step();
			Assert.True(panel.rewardedButton.interactable);
			panel.ToggleBanner();
			Assert.True(MoPubAndroid.BannerShown);

			Object.Destroy(ads.gameObject);
			Engine.Step();
			// This manager has ads forced off, so a scene's own manager created after it is gone
			// after one step; `== null` uses Unity's check for destroyed objects.
			Scene<AdsManager>(a => a.forceDisableAds = true);
			var own = Scene<AdsManager>(); // a scene's own, while ads are turned off
			Engine.Step();
			Assert.True(own == null);
		}

		[Fact]
		public void KitUnlocksWithRewardedAdOnceOneIsAvailable()
		{
			App();
			var ads = Ads("banner", "", "");
			var kit = new Kit { Id = 9100, Name = "Funk", Price = 500 };
			Directory.CreateDirectory(kit.DataPath);
			// A one-byte file at the asset bundle path gives the kit a file there without a real
			// download.
			File.WriteAllBytes(kit.AssetBundlePath, new byte[] { 1 });
			var card = Card(kit);
			Engine.Step();

			card.PlayWithAd();
			Assert.True(Alerts.alert.activeSelf);
			Assert.Equal("Ad not available", Alerts.titleLabel.text);
			// With no rewarded id, the alert has only its dismiss button.
			Assert.False(Alerts.buttonTrue.activeSelf);
			Engine.Click(Alerts.buttonFalse);

			ads.androidConfig.RewardedId = "rewarded";
			Engine.RunFor(ads.secondsToRetry + 0.1f);
			card.PlayWithAd();
			Assert.True(Engine.RunUntil(() => SceneNavigation.CurrentScene == "game", 1));
			Assert.Same(kit, MainManager.Instance.GameKit);
			Assert.Contains(AppMetrica.Reported, e => e.name == "unlock_kit_with_ad" && (string)e.parameters["kit_name"] == "Funk");
		}
	
		[Fact]
		public void RemoveAdsScreenLinksAndAlternatesItsFeatures()
		{
			App();
			var screen = Scene<RemoveAdsController>(r => { r.termsURL = "https://pads.example/terms"; r.privacyURL = "https://pads.example/privacy"; });
			var features = Scene<RemoveAdsAnimationsController>();
			// Each feature animator gets a RemoveAdsAnimation with its text key and an animation
			// wrapper behaviour.
			foreach (var (animator, key) in new[] { (features.Animation1, "app_kits_premium"), (features.Animation2, "app_watch_ad") })
			{
				var feature = animator.gameObject.AddComponent<RemoveAdsAnimation>();
				feature.LocalizationKey = key;
				feature.RemoveAdsAnimationController = features.gameObject;
				animator.behaviours.Add(new AnimationWrapper());
			}
			Engine.Step();
			Assert.False(screen.restoreButton.activeSelf);
			Assert.Equal("PREMIUM", features.featureText.text);
			Assert.False(features.Animation2.gameObject.activeSelf);

			features.Animation1.Play("Animate");
			features.Animation1.Play("Idle");
			// After one animate-then-idle cycle and 0.6 s, the text shows the second feature at
			// full alpha and a transition is triggered.
			Engine.RunFor(0.6f);
			Assert.Equal("WATCH AD", features.featureText.text);
			Assert.Equal(1, features.featureText.alpha);
			Assert.Contains("Transition", features.mainAnimator.Triggers);
			features.OnTransitionUpdateContent();
			Assert.True(features.Animation2.gameObject.activeSelf && !features.Animation1.gameObject.activeSelf);
			Assert.Contains("Start", features.Animation2.Triggers);

			screen.clickTermsOfUseButton();
			screen.clickPrivacyPolicyButton();
			// The opened links must be the terms and then the privacy link, in that order.
			Assert.Equal(new[] { screen.termsURL, screen.privacyURL }, Application.OpenedUrls.TakeLast(2));
			screen.ShowMoreInfo();
			Engine.Step();
			Assert.Equal("RemoveAdsInfo", SceneNavigation.CurrentScene);
		}
	}
}
