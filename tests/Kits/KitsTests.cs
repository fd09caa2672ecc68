/*
 * Drives the Kits screen against the test server. It covers card order and the lock, price and
 * premium states, refresh and persistence across a restart, how login and logout treat the stored
 * list, purchases per account, buying with coins, downloading under the loading overlay, preview
 * playback, and kits read from streaming assets. Kits() builds the app with a coins controller.
 * Screen() builds a new KitsController each time and waits for its cards, so calling it again
 * after a server change shows the refreshed list.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class KitsTests : ScreenTest
	{
		void Kits()
		{
			App();
			// The coins controller is added after App, and one step lets their startup run.
			Scene<CoinsController>();
			Engine.Step();
		}

		// The Kits scene: a controller with a card prefab (a KitPlayer in it) and a parent
		KitCard[] Screen()
		{
			var prefab = Scene<KitCard>(null, Engine.Prefab("card"));
			var player = new GameObject("player");
			// The card prefab has its KitPlayer on a child, so each instantiated card carries its
			// own preview player.
			player.transform.SetParent(prefab.transform);
			Scene<KitPlayer>(null, player);
			var screen = Scene<KitsController>(c => c.cardPrefab = prefab);
			Assert.True(Engine.RunUntil(() => screen.cardsParent.childCount > 0));
			Engine.Step();
			// Cards come back in their child order, which the ordering test compares to the sorted
			// Order values.
			return screen.cardsParent.Cast<Transform>().Select(t => t.GetComponent<KitCard>()).ToArray();
		}

		/// <summary>
		/// Gives null when no card has the id and throws if two do.
		/// </summary>
		static KitCard Of(KitCard[] cards, int id) { return cards.SingleOrDefault(c => c.kit.Id == id); }

		/// <summary>
		/// A free kit with order 9 and one tile; the streaming-assets test rewrites its price by
		/// string replacement.
		/// </summary>
		static string KitJson(int id) { return "{\"id\":" + id + ",\"name\":\"Extra\",\"colorBackground\":\"1;2;3\",\"price\":0,\"order\":9,\"bpm\":120,\"tiles\":[{\"column\":1,\"beat\":2}]}"; }

		[Fact]
		public void KitsScreenListsServerKitsInOrderWithLockAndPrice()
		{
			Kits();
			var cards = Screen();
			Assert.Equal(cards.Select(c => c.kit.Order).OrderBy(o => o), cards.Select(c => c.kit.Order));
			// Seed kits 1, 2 and 3 serve as the free, priced and premium cases.
			KitCard free = Of(cards, 1), priced = Of(cards, 2), premium = Of(cards, 3);
			Assert.Equal("WARM UP", free.nameLabel.text);
			Assert.False(free.lockedContainer.activeSelf);
			Assert.True(free.scoreLabel.gameObject.activeSelf);
			Assert.True(priced.lockedContainer.activeSelf && priced.priceContainer.activeSelf && priced.tryButton.activeSelf);
			Assert.Equal("150", priced.priceLabel.text);
			Assert.True(premium.premiumContainer.activeSelf && !premium.priceContainer.activeSelf);
			Assert.Equal("PREMIUM", premium.priceLabel.text);
			// A nonzero timestamp shows that the list was fetched and stored.
			Assert.NotEqual(0, KitsDataContainer.Instance.Data.Timestamp);
		}

		[Fact]
		public void RefreshAppliesNewAndDeletedKitsAndListSurvivesRestart()
		{
			Kits();
			Screen();
			Server.PutKit(KitJson(9101));
			// Building the screen again picks up the kit added to the server as new, and later its
			// deletion.
			Assert.True(Of(Screen(), 9101).newContainer.activeSelf);

			Server.DeleteKit(9101);
			Assert.Null(Of(Screen(), 9101));

			Engine.Quit();
			// Resetting over the same data path restarts on the saved list, which must keep the
			// seed kits and not the deleted one.
			Engine.Reset(DataPath);
			Kits();
			var cards = Screen();
			Assert.Equal(new[] { 1, 2, 3 }, cards.Select(c => c.kit.Id).Where(id => id <= 3).OrderBy(id => id));
			Assert.Null(Of(cards, 9101));
		}

		[Fact]
		public void LoginRefetchesTheWholeListOnceAndLogoutClearsIt()
		{
			Kits();
			int count = Screen().Length;
			Login("kits-login@example.com");
			// Login clears the timestamp, so the whole list is fetched again and comes back with
			// the same length.
			Assert.Equal(0, KitsDataContainer.Instance.Data.Timestamp);
			Assert.Equal(count, Screen().Length);

			LoginManager.Instance.Logout();
			Assert.Empty(KitsDataContainer.Instance.Data.Kits);
			Assert.Equal(0, KitsDataContainer.Instance.Data.Timestamp);
		}

		[Fact]
		public void KitBoughtOnServerShowsUnlockedForItsAccountOnly()
		{
			Server.AddAccount("Other", "kits-other@example.com", "secret");
			// Another account's purchase of kit 3 must not unlock it for the buyer.
			Server.AddPurchase("kits-other@example.com", 3);
			Kits();
			Login("kits-buyer@example.com");
			// This purchase is made after login, yet the screen built next shows kit 2 as
			// unlocked.
			Server.AddPurchase("kits-buyer@example.com", 2);
			var cards = Screen();
			Assert.False(Of(cards, 2).lockedContainer.activeSelf);
			Assert.True(Of(cards, 3).lockedContainer.activeSelf);
			Assert.True(PurchasesDataContainer.Instance.HasPurchasedKit(2));
			Assert.NotEqual("0", PurchasesDataContainer.Instance.Data.Timestamp);

			LoginManager.Instance.Logout();
			// A nullable flag keeps an unanswered login apart from a failed one, and the wait
			// needs an explicit true.
			bool? done = null;
			LoginManager.Instance.RequestEmailLogin("kits-other@example.com", "secret", ok => done = ok);
			Assert.True(Engine.RunUntil(() => done == true));
			cards = Screen();
			Assert.True(Of(cards, 2).lockedContainer.activeSelf);
			Assert.False(Of(cards, 3).lockedContainer.activeSelf);
		}

		[Fact]
		public void BuyingTakesCoinsOrOffersAnAd()
		{
			Kits();
			var card = Card(new Kit { Id = 9102, Name = "Rock", Price = 150 });
			// With 100 coins, the 150 price can't be met, so an alert offers an ad and the kit
			// stays locked.
			CoinsController.Instance.AddCoins(100, false);
			Engine.Step();
			card.Select();
			Assert.True(Alerts.alert.activeSelf);
			Assert.Equal("Not enough coins", Alerts.titleLabel.text);
			Assert.Equal("Watch ad", Alerts.buttonTrueLabel.text);
			Assert.True(card.lockedContainer.activeSelf);
			Alerts.ButtonClick(false);

			CoinsController.Instance.AddCoins(100, false);
			// After another 100 coins, buying takes 150 and leaves 50.
			card.Select();
			Assert.Equal(50, CoinsController.Instance.coins);
			Assert.False(card.kit.IsLocked || card.lockedContainer.activeSelf);
		}

		[Fact]
		public void SelectingDownloadsUnderTheOverlayThenLoadsGame()
		{
			Kits();
			Overlay();
			var card = Card(new Kit { Id = 1, Name = "Warm Up" });
			Engine.Step();
			card.Select();
			Assert.True(LoadingController.Instance.IsLoading);
			Assert.Equal("DOWNLOADING KIT", Object.FindObjectOfType<LoadingCanvasController>().text.text);
			Assert.True(Engine.RunUntil(() => SceneNavigation.CurrentScene == "game"));
			Assert.Same(card.kit, MainManager.Instance.GameKit);
			// The downloaded kit is saved under Kits as its id plus ".kit".
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Kits", "1.kit")));
			Assert.False(LoadingController.Instance.IsLoading);
		}

		[Fact]
		public void CancellingTheOverlayStaysAndAFailedDownloadAlerts()
		{
			Kits();
			Overlay();
			var card = Card(new Kit { Id = 2, Name = "Night Drive" });
			// Marked as bought, so selecting it downloads instead of offering a purchase.
			card.kit.IsPurchasedLocal = true;
			Engine.Step();
			card.Select();
			Object.FindObjectOfType<LoadingCanvasController>().CancelLoading();
			Assert.True(Engine.RunUntil(() => MainManager.Instance.GameKit == card.kit));
			Engine.Step(5);
			// After a cancel, the game kit is still set but the scene does not switch to the game.
			Assert.NotEqual("game", SceneNavigation.CurrentScene);

			// Id 9999 is not on the server, so selecting it ends in a download-failed alert.
			var missing = Card(new Kit { Id = 9999, Name = "Gone" });
			Engine.Step();
			missing.Select();
			Assert.True(Engine.RunUntil(() => Alerts.alert.activeSelf));
			Assert.Equal("Download failed", Alerts.titleLabel.text);
			Assert.False(missing.kit.IsDownloaded || LoadingController.Instance.IsLoading);
		}

		[Fact]
		public void PreviewDownloadsPlaysAndPausesOnePlayerAtATime()
		{
			Kits();
			var cards = Screen();
			KitPlayer first = Of(cards, 1).GetComponentInChildren<KitPlayer>(), second = Of(cards, 2).GetComponentInChildren<KitPlayer>();
			// A player counts as playing when any of its audio sources plays.
			System.Func<KitPlayer, bool> playing = p => p.GetComponents<AudioSource>().Any(s => s.isPlaying);

			first.OnButtonClick();
			Assert.True(first.loadingIndicator.gameObject.activeSelf);
			Assert.True(Engine.RunUntil(() => playing(first)));
			Assert.True(first.pauseButton.activeSelf && !first.loadingIndicator.gameObject.activeSelf);

			second.OnButtonClick();
			// Starting the second preview pauses the first, and only one player is current at a
			// time.
			Assert.False(playing(first));
			Assert.True(first.playButton.activeSelf);
			Assert.True(Engine.RunUntil(() => playing(second)));
			Assert.Same(second, KitPlayer.CurrentPlayer);

			second.OnButtonClick();
			Assert.False(playing(second));
			// Clicking the playing preview again pauses it and clears the current player.
			Assert.Null(KitPlayer.CurrentPlayer);
		}

		[Fact]
		public void BuiltInKitIsReadFromStreamingAssets()
		{
			string folder = Path.Combine(Application.streamingAssetsPath, "Kits", "Test Kit");
			Directory.CreateDirectory(folder);
			try
			{
				// The kit file is a zip with a single "json" entry, the price changed to 40.
				using (var zip = ZipFile.Open(Path.Combine(folder, "android.kit"), ZipArchiveMode.Create))
				using (var writer = new StreamWriter(zip.CreateEntry("json").Open()))
					writer.Write(KitJson(9103).Replace("\"price\":0", "\"price\":40"));

				Kit kit = Kit.LoadFromStreamingAssets("Test Kit");
				// The name comes from the folder, not from the "Extra" in the JSON, while id and
				// price come from the JSON.
				Assert.Equal(("Test Kit", 9103, 40), (kit.Name, kit.Id, kit.Price));
				kit.LoadAssetBundle();
				Assert.NotNull(kit.AssetBundle.LoadAsset<TextAsset>("json"));
				kit.UnloadAssetBundle();
			}
			finally { Directory.Delete(folder, true); }
		}
	}
}
