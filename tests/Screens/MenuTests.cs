/*
 * Covers the main menu, subscription effects, scene navigation, difficulty choice, alert buttons,
 * translated text, and coins kept across restarts. Menu() gathers a play object and the signature
 * and coins buttons under buttonsParent, so buttons[0] is play. Restarts use Engine.Reset on the
 * same DataPath so that saved preferences carry over.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests.Screens
{
	public class MenuTests : ScreenTest
	{
		MainMenuController Menu()
		{
			var menu = Scene<MainMenuController>();
			var play = new GameObject("play").transform;
			play.SetParent(menu.buttonsParent);
			menu.signatureButton.transform.SetParent(menu.buttonsParent);
			menu.coinsButton.transform.SetParent(menu.buttonsParent);
			// The buttons are taken in child order: play, then signature, then coins.
			menu.buttons = menu.buttonsParent.Cast<RectTransform>().ToArray();
			return menu;
		}

		[Fact]
		public void MainMenuShowsServerStatsAndPlayGoesToKitsOnHard()
		{
			App();
			var menu = Menu();
			Assert.True(Engine.RunUntil(() => menu.seasonLabel.gameObject.activeSelf));
			Engine.RunFor(1);

			Assert.True(menu.newKitsBadge.activeSelf);
			Assert.Matches(@"^Season \d+$", menu.seasonLabel.text);
			// The season duration must read like "(2d 3h 4m)".
			Assert.Matches(@"^\(\d+d \d+h \d+m\)$", menu.seasonDurationLabel.text);
			Assert.Equal(1, menu.seasonDurationLabel.alpha);
			Assert.True(menu.signatureButton.activeSelf && menu.coinsButton.activeSelf);

			menu.PlayGame();
			Engine.Step();
			Assert.Equal(GameDifficulty.Hard, MainManager.Instance.Difficulty);
			Assert.Equal("Kits", SceneNavigation.CurrentScene);
			// Opening Kits from the menu clears the new-kits flag.
			Assert.False(KitsManager.Instance.HasNewKits);
		}

		[Fact]
		public void SubscriberSeesNoSignatureCoinsOrLockedKits()
		{
			App();
			_ = IAPManager.Instance;
			Engine.Step();
			Assert.False(IAPManager.Instance.IsSubscribed);
			Assert.Equal("$1.99", IAPManager.Instance.FindProduct(IAPManager.SUBSCRIPTION_WEEK).metadata.localizedPriceString);
			// A yearly subscription receipt is given after the weekly price is checked.
			UnityPurchasing.GiveReceipt(IAPManager.SUBSCRIPTION_YEAR);

			var menu = Menu();
			Scene<CoinsController>();
			Overlay();
			var card = Card(new Kit { Id = 2, Name = "Night Drive", Price = 500 });
			Engine.Step();
			Assert.False(menu.signatureButton.activeSelf || menu.coinsButton.activeSelf);
			// With the signature and coins buttons hidden, the first button sits at y 0.
			Assert.Equal(0, menu.buttons[0].anchoredPosition.y);
			Assert.False(card.lockedContainer.activeSelf);
			card.Select();
			Assert.False(Alerts.alert.activeSelf);
			Assert.True(Engine.RunUntil(() => SceneNavigation.CurrentScene == "game"));
		}

		[Fact]
		public void NavigationPopsBackThroughTheStackThenToKits()
		{
			App();
			// The stack is MainMenu, Settings, Login, Register, with a step between pushes.
			SceneNavigation.Show("MainMenu");
			foreach (string scene in new[] { "Settings", "Login", "Register" })
			{
				Engine.Step();
				SceneNavigation.Push(scene);
			}
			Engine.Step();
			Assert.Equal("Login", SceneNavigation.PreviousScene);

			SceneNavigation.Pop(2);
			Engine.Step();
			Assert.Equal("Settings", SceneNavigation.CurrentScene);
			// Pop(2) goes back to Settings and remembers Register as the last scene left.
			Assert.Equal("Register", SceneNavigation.LastScene);
			SceneNavigation.Pop();
			Engine.Step();
			Assert.Equal("MainMenu", SceneNavigation.CurrentScene);
			SceneNavigation.Pop();
			Engine.Step();
			// Popping past MainMenu lands on Kits.
			Assert.Equal("Kits", SceneNavigation.CurrentScene);
		}

		[Fact]
		public void ChosenDifficultyIsShownTranslatedAndKept()
		{
			App();
			var indicator = Scene<DifficultyIndicator>();
			var prepared = new GameObject("difficulty");
			prepared.SetActive(false);
			var choice = prepared.AddComponent<DifficultySelectionAlert>();
			// Show("difficulty") activates the prepared alert with that name.
			Alerts.preparedAlerts = new[] { prepared };
			Engine.Step();
			Assert.Equal("CHOOSE", indicator.text.text);

			var open = new GameObject("choose");
			open.AddComponent<Button>().onClick.AddListener(() => Alerts.Show("difficulty"));
			Engine.Click(open);
			Assert.True(prepared.activeSelf);
			choice.SelectEasy();
			Assert.Equal("EASY", indicator.text.text);
			Assert.False(prepared.activeSelf);

			Engine.Quit();
			// After a restart on the same data path, the chosen Easy difficulty is read back.
			Engine.Reset(DataPath);
			App();
			Assert.Equal(GameDifficulty.Easy, MainManager.Instance.Difficulty);
		}

		[Fact]
		public void AlertButtonsRunTheirActions()
		{
			App();
			// A new account name on every run.
			Login(Guid.NewGuid() + "@mail.example");
			LoginManager.Instance.AskForLogout();
			Assert.True(Alerts.alert.activeSelf);
			Assert.Equal("Log out", Alerts.titleLabel.text);
			Assert.Equal("Do you want to log out?", Alerts.messageLabel.text);
			Assert.Equal("Cancel", Alerts.buttonFalseLabel.text);

			Engine.Click(Alerts.buttonFalse);
			Assert.False(Alerts.alert.activeSelf);
			Assert.True(LoginManager.Instance.IsLoggedIn);

			LoginManager.Instance.AskForLogout();
			Assert.Equal("Confirm", Alerts.buttonTrueLabel.text);
			Engine.Click(Alerts.buttonTrue);
			Assert.False(LoginManager.Instance.IsLoggedIn);
			Assert.False(Alerts.alert.activeSelf);
		}

		[Fact]
		public void TranslatedTextsFormatTheirArguments()
		{
			var label = Scene<TranslateText>(t => { t.key = "app_season_name"; t.arguments = new[] { "7" }; });
			var text = label.gameObject.AddComponent<Text>();
			Engine.Step();
			Assert.Equal("Season 7", text.text);
			// A key with no translation comes back unchanged.
			Assert.Equal("app_unknown", LanguageManager.GetTranslatedText("app_unknown"));
		}

		[Fact]
		public void CoinsAreKeptAcrossRuns()
		{
			App();
			Scene<CoinsController>().AddCoins(150, true);
			var multiply = Scene<MultiplyCoinsButton>();
			Engine.Step();
			Assert.Equal("Get 2X coins", multiply.label.text);

			// The second run begins without a Quit; 150 saved minus 100 leaves 50.
			Engine.Reset(DataPath);
			App();
			Scene<CoinsController>().AddCoins(-100, false);
			Assert.Equal(50, CoinsController.Instance.coins);
		}
	}
}
