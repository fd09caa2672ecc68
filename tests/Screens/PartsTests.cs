/*
 * Checks smaller parts on their own: analytics events sent to Firebase and AppMetrica, system
 * sounds with mute and fade, the loading overlay and its cancel, the share intent, text and number
 * helpers, moving a container above the keyboard, and a fade that removes itself.
 */
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Screens
{
	public class PartsTests : ScreenTest
	{
		[Fact]
		public void AnalyticsEventsReachBothServices()
		{
			App();
			MainManager.Instance.Difficulty = GameDifficulty.Normal;
			Analytics.KitStart(new Kit { Name = "Rock" });
			var firebase = FirebaseAnalytics.Logged.Last();
			Assert.Equal("kit_start", firebase.name);
			// Normal difficulty is sent as 2, a long for Firebase and an int for AppMetrica.
			Assert.Equal(new object[] { "Rock", 2L }, firebase.parameters.Select(p => p.Value));
			var metrica = AppMetrica.Reported.Last();
			Assert.Equal("kit_start", metrica.name);
			Assert.Equal(2, metrica.parameters["difficulty"]);

			AnalyticsEvent.Create("flags").AddParam("on", true).AddParam("ratio", 0.5f).Send();
			// Firebase gets true as 1L and 0.5f as a double.
			Assert.Equal(new object[] { 1L, 0.5 }, FirebaseAnalytics.Logged.Last().parameters.Select(p => p.Value));
		}

		[Fact]
		public void SystemSoundsPlayUnlessMuted()
		{
			App();
			var audio = AudioManager.Instance;
			// The wait lasts until all 20 sources exist.
			Assert.True(Engine.RunUntil(() => audio.GetComponents<AudioSource>().Length == 20));
			audio.PlayEffect(AudioManager.COIN);
			// System sounds start muted, so the coin effect does not play.
			Assert.False(audio.IsPlaying(AudioManager.COIN));

			audio.IsSystemSoundMuted = false;
			audio.PlayEffect(AudioManager.COIN);
			Assert.True(audio.IsPlaying(AudioManager.COIN));
			audio.PauseEffect(AudioManager.COIN);
			Assert.False(audio.IsPlaying(AudioManager.COIN));

			audio.PlayEffect(AudioManager.BIP_1, true);
			audio.FadeOut(AudioManager.BIP_1);
			Engine.RunFor(1.1f);
			Assert.False(audio.IsPlaying(AudioManager.BIP_1));
			// A fade-out stops the looping effect within 1.1 s and leaves every source back at
			// volume 1.
			Assert.All(audio.GetComponents<AudioSource>(), s => Assert.Equal(1, s.volume));
		}

		[Fact]
		public void LoadingOverlayShowsAndCancels()
		{
			App();
			var prefab = Engine.Prefab("loading");
			prefab.AddComponent<Animator>();
			Scene<LoadingCanvasController>(null, prefab);
			var loading = Scene<LoadingController>(l => l.loadingPrefab = prefab);
			bool cancelled = false;
			// A null text shows "LOADING..." and the cancel button is offered.
			loading.Show(null, true, () => cancelled = true);
			var overlay = Object.FindObjectOfType<LoadingCanvasController>();
			Assert.Equal("LOADING...", overlay.text.text);
			Assert.True(overlay.cancelButton.activeSelf);
			Assert.True(overlay.GetComponent<Animator>().Bools["Visible"]);

			overlay.CancelLoading();
			Assert.True(cancelled);
			Assert.False(loading.IsLoading);
			Assert.False(overlay.GetComponent<Animator>().Bools["Visible"]);
			Engine.RunFor(1.1f);
			// Once the hide animation has run, the overlay object is destroyed.
			Assert.True(overlay == null);
		}

		[Fact]
		public void ShareSendsTheImageIntent()
		{
			Scene<Share>().ShareImg();
			var intent = AndroidJavaObject.StartedIntents.Last();
			Assert.Equal("android.intent.action.SEND", intent.action);
			Assert.Equal("image/jpeg", intent.type);
			Assert.Equal("file:///assets/Resources/sprites/noLoadKit.jpg", intent.extras["android.intent.extra.STREAM"].ToString());
		}

		[Fact]
		public void TextAndNumberHelpersFormatAsScreensShowThem()
		{
			Assert.Equal("999", 999.ToCoinsString());
			// Coin counts are cut to whole units: 12500 gives "12K" and 3200000 gives "3M".
			Assert.Equal("12K", 12500.ToCoinsString());
			Assert.Equal("3M", 3200000.ToCoinsString());
			// Durations are in milliseconds: 2 days, 3 hours and 4 minutes give "(2d 3h 4m)".
			Assert.Equal("(2d 3h 4m)", (2 * 86400000L + 3 * 3600000L + 4 * 60000L).GetFormattedRankingDuration());
			// The search ignores accents and case.
			Assert.True("Café Olé".SearchCompare("cafe ole"));
			Assert.Equal(0, Color.red.Transparent().a);

			var picture = new Texture2D(30, 20);
			picture.SetPixel(15, 10, Color.red);
			// The 30 by 20 picture shrinks to width 10, and its red centre pixel at (15, 10) lands
			// at (5, 5).
			var square = picture.ResizeAsRect(10);
			Assert.Equal(10, square.width);
			Assert.Equal(Color.red, square.GetPixel(5, 5));
		}

		[Fact]
		public void ContainerMovesAboveTheKeyboard()
		{
			var screen = Scene<CanvasScaler>();
			var container = Scene<CanvasContainer>(null, new GameObject("container"));
			var input = Scene<InputField>();
			input.transform.SetParent(screen.transform);
			input.transform.position = new Vector3(0, -500, 0);
			var mover = Scene<MoveUpOnKeyboardOpen>(m => { m.container = container.transform; m.inputs = new[] { input }; }, screen.gameObject);
			TouchScreenKeyboard.area = new Rect(0, 0, 800, 400);

			input.ActivateInputField();
			Engine.RunFor(0.5f);
			// With a 400-high keyboard and the input at y -500, the container's offsets rise by
			// 250.
			Assert.Equal(new Vector2(0, 250), ((RectTransform)container.transform).offsetMin);
			Assert.Equal(new Vector2(0, 250), ((RectTransform)container.transform).offsetMax);

			input.DeactivateInputField();
			Engine.RunFor(0.5f);
			Assert.Equal(Vector2.zero, ((RectTransform)container.transform).offsetMax);
			// The keyboard area is static and is reset so later tests see no keyboard.
			TouchScreenKeyboard.area = default;
		}

		[Fact]
		public void FadeOutLeavesNothingOverTheScreen()
		{
			var fade = Scene<FadeOut>().gameObject; // a full-screen image
			Engine.RunFor(1);
			// The fade destroys its own object within a second.
			Assert.True(fade == null);
		}
	}
}
