/*
 * Exercises the kit ranking, season ranking and kit-card king screens from start to finish. Each
 * test seeds the shared test server with a kit and scores, builds the app objects with App, and
 * logs in where it needs to. It then wires a ranking screen with Ranking and steps the engine
 * until rows or an empty state appear. Each test uses its own kit id and fresh random emails, so
 * scores from one test never reach another test's ranking, even though the server lives for the
 * whole run.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Screens
{
	public class RankTests : ScreenTest
	{
		/// <summary>
		/// These are the row's topColors. The first test expects position 1 in Gold, position 2 in
		/// Silver and position 3 in black, which is the colour used once the list runs out.
		/// </summary>
		static readonly Color Gold = new Color(1, 0.8f, 0), Silver = new Color(0.7f, 0.7f, 0.7f);

		// The kit ranking screen as the scene holds it (tabs, difficulty toggles, row prefabs)
		RankController Ranking(int kitId)
		{
			// This comes first because the test later reads RankLoadingController.Instance to
			// check that its indicator is hidden once the rows have loaded.
			Scene<RankLoadingController>();
			// MainManager.Instance must already exist, so App has to run before this.
			MainManager.Instance.CurrentKit = new Kit { Id = kitId, Name = "Rank" };
			var row = Engine.Prefab("row");
			// The RankRow goes onto the prefab object itself, so every row the controller clones
			// carries it. Rows therefore show up named like "separator(Clone)".
			Scene<RankRow>(r => r.topColors = new[] { Gold, Silver }, row);
			var count = Engine.Prefab("count");
			// The count prefab gets a Text and the key "{0} players", so the controller's count
			// row reads, for example, "51 players".
			Scene<TranslateText>(t => t.key = "{0} players", count).gameObject.AddComponent<Text>();
			var rank = Scene<RankController>(r => { r.rowPrefab = row; r.userSeparatorPrefab = Engine.Prefab("separator"); r.userCountPrefab = count; });
			// The scroll's content is pointed at rowsParent so that the scroll view and the row
			// list share one transform.
			rank.rankScroll.content = (RectTransform)rank.rowsParent;
			rank.connectGeneric = null;
			return rank;
		}

		/// <summary>
		/// Registers an account under a random email and posts a single score for the kit and
		/// difficulty, so the name is the only fixed value.
		/// </summary>
		static string Player(string name, int kitId, int difficulty, int score)
		{
			string email = Guid.NewGuid() + "@mail.example";
			Server.AddAccount(name, email, "secret");
			Server.AddScore(email, kitId, difficulty, score, 0.5f);
			return email;
		}

		static void PutKit(int id)
		{
			// A minimal kit JSON with no tiles, so the ranking has a kit to attach scores to.
			Server.PutKit("{\"id\":" + id + ",\"name\":\"Rank\",\"colorBackground\":\"0;0;0\",\"price\":0,\"bpm\":120,\"tiles\":[]}");
		}

		[Fact]
		public void KitRankingListsTheServerScoresWithThePlayer()
		{
			const int kitId = 7001;
			PutKit(kitId);
			// This creates 50 difficulty-3 players scoring 1000 down to 951, which fills the top
			// list exactly.
			for (int i = 0; i < 50; i++) Player("P" + i, kitId, 3, 1000 - i);
			App();
			string me = Guid.NewGuid() + "@mail.example";
			Login(me);
			// My 5 points rank last, 51st, so the list holds 50 rows, a separator, my own row and
			// the count row: 53 children in all.
			Server.AddScore(me, kitId, 3, 5, 0.4f);
			// This difficulty-2 score must stay out of the Hard list. It is what the Normal toggle
			// shows later.
			Server.AddScore(me, kitId, 2, 9000, 0.9f);
			MainManager.Instance.Difficulty = GameDifficulty.Hard;
			var rank = Ranking(kitId);
			Assert.True(Engine.RunUntil(() => rank.rowsParent.childCount == 53));
			Assert.False(RankLoadingController.Instance.indicator.activeSelf);

			var rows = rank.rowsParent.Cast<Transform>().ToList();
			var first = rows[0].GetComponent<RankRow>();
			Assert.Equal("P0", first.nameLabel.text);
			Assert.Equal("1º", first.positionLabel.text);
			Assert.Equal(Gold, first.positionLabel.color);
			Assert.Equal(Silver, rows[1].GetComponent<RankRow>().positionLabel.color);
			Assert.Equal(Color.black, rows[2].GetComponent<RankRow>().positionLabel.color);
			Assert.Equal("separator(Clone)", rows[50].name);
			var mine = rows[51].GetComponent<RankRow>();
			Assert.Equal("51º", mine.positionLabel.text);
			Assert.True(mine.highlight.activeSelf);
			Assert.Equal("51 players", rows[52].GetComponent<Text>().text);
			// HighestScore follows the selected difficulty's own score (5), not my overall best of
			// 9000.
			Assert.Equal(5, MainManager.Instance.CurrentKit.HighestScore);

			rank.normalToggle.isOn = true;
			// On Normal only my score exists, so two children are expected. The extra Step lets
			// the row apply its data before its labels are read.
			Assert.True(Engine.RunUntil(() => rank.rowsParent.childCount == 2));
			Engine.Step();
			mine = rank.rowsParent.GetChild(0).GetComponent<RankRow>();
			Assert.True(mine.highlight.activeSelf);
			Assert.Equal("9000", mine.scoreLabel.text);
			Assert.Equal(9000, MainManager.Instance.CurrentKit.HighestScore);
		}

		[Fact]
		public void KitRankingAsksToLogInAndShowsEmptyRankings()
		{
			const int kitId = 7002;
			PutKit(kitId);
			App();
			var rank = Ranking(kitId);
			Engine.Step();
			// While logged out, the default tab asks for a Facebook login and the global tab asks
			// for an email login.
			Assert.True(rank.connectFacebook.activeSelf);
			rank.globalToggle.isOn = true;
			Assert.True(rank.connectEmail.activeSelf);
			Assert.True(rank.myScoreContainer.activeSelf);

			Login(Guid.NewGuid() + "@mail.example");
			// After login, a kit with no scores shows globalRankEmpty and creates no rows.
			Assert.True(Engine.RunUntil(() => rank.globalRankEmpty.activeSelf));
			Assert.Equal(0, rank.rowsParent.childCount);
			rank.globalToggle.isOn = false;
			Assert.True(rank.connectFacebook.activeSelf);
		}

		[Fact]
		public void RowShowsThePictureOfItsLastData()
		{
			App();
			Login(Guid.NewGuid() + "@mail.example");
			UserData me = null;
			// The upload finishes before the user data is read, so me.imageUrl points at a picture
			// the server really holds.
			LoginManager.Instance.StartCoroutine(API.UpdatePicture(new Texture2D(8, 8), ok => LoginManager.Instance.StartCoroutine(API.GetUserData(u => me = u))));
			Assert.True(Engine.RunUntil(() => me != null, 10));
			var shown = new Texture2D(4, 4);
			WebImageCache.Instance.CacheTexture(shown, "https://pads.example/shown.jpg");
			var row = Scene<RankRow>(r => r.topColors = new[] { Gold });

			// The data is assigned twice in a row. The loaded picture must belong to the second
			// item, not to the first one's slower server download.
			row.data = new RankRowItem(new RankItemData { user = new RankItemData.User { name = "Old", imageUrl = me.imageUrl } }, 0);
			row.data = new RankRowItem(new RankItemData { user = new RankItemData.User { name = "New", imageUrl = "https://pads.example/shown.jpg" } }, 1);
			Engine.RunFor(1);
			// The second URL is already cached, so the row must show that exact texture.
			Assert.Same(shown, row.userImage.sprite.texture);
			Assert.Same(shown, WebImageCache.Instance.GetCachedTexture("https://pads.example/shown.jpg"));
		}

		[Fact]
		public void SeasonPagesMoveAndRelabel()
		{
			App();
			string me = Guid.NewGuid() + "@mail.example";
			Login(me);
			// Kit 1 gets a very large score, so my highlighted row appears in the season rows.
			Server.AddScore(me, 1, 3, 1000000, 0.5f);
			var rank = Ranking(1);
			rank.connectGeneric = new GameObject("connect");
			rank.wantsLocalScore = false;
			var page = Engine.Prefab("page");
			Scene<SeasonRankPageIndicator>(null, page).gameObject.AddComponent<Image>();
			var season = Scene<SeasonRankController>(s => { s.rankController = rank; s.pagePrefab = page; });
			// There is one price label. It reads "Loading..." until the rewards arrive.
			var rewards = Scene<SeasonRewardsController>(s => s.prices = new[] { Scene<TMPro.TextMeshProUGUI>() });
			foreach (var label in new[] { season.seasonLabel, season.seasonDurationLabel, rewards.seasonLabel, rewards.seasonDurationLabel })
			{
				// The season name labels get the season key, and the duration labels get a
				// two-value format.
				label.key = label.name == "seasonLabel" ? "app_season_name" : "{0} - {1}";
				label.gameObject.AddComponent<Text>();
			}
			Engine.Step();
			Assert.Equal("Loading...", rewards.prices[0].text);

			Assert.True(Engine.RunUntil(() => rank.rowsParent.childCount > 0 && season.pagesContainer.childCount > 1));
			Engine.Step();
			// The number of page indicators is taken as the current season's number. Being on the
			// last page disables the next button.
			int current = season.pagesContainer.childCount;
			Assert.Equal("Season " + current, season.seasonLabel.GetComponent<Text>().text);
			Assert.Equal("Season " + current, rewards.seasonLabel.GetComponent<Text>().text);
			Assert.DoesNotContain("--", rewards.seasonDurationLabel.GetComponent<Text>().text);
			Assert.Contains(rank.rowsParent.Cast<Transform>(), r => r.GetComponent<RankRow>().highlight.activeSelf);
			Assert.False(season.nextButton.interactable);

			season.PreviousSeason();
			Assert.Equal(2, season.Page);
			Assert.Equal("Season " + (current - 1), season.seasonLabel.GetComponent<Text>().text);
			Assert.True(season.nextButton.interactable);
			// An earlier season's duration is shown as dashes, while the current season shows real
			// dates.
			Assert.Equal("--/-- - --/--", season.seasonDurationLabel.GetComponent<Text>().text);
			var indicators = season.pagesContainer.GetComponentsInChildren<SeasonRankPageIndicator>();
			// The selected page's indicator is red and the others are gray. A pointer press on an
			// indicator jumps straight to its page.
			Assert.Equal(Color.red, indicators.Single(p => p.page == 2).GetComponentInChildren<Image>().color);
			Assert.Equal(Color.gray, indicators.Single(p => p.page == 1).GetComponentInChildren<Image>().color);
			Engine.PointerDown(indicators.Single(p => p.page == 1).gameObject);
			Assert.Equal(1, season.Page);
		}

		[Fact]
		public void WorldRankingCrownsTheKingOnTheKitCard()
		{
			const int kitId = 7003;
			PutKit(kitId);
			// Ana has the top Hard score, so she is the king the card should crown.
			Player("Ana", kitId, 3, 1234);
			Player("Bo", kitId, 3, 900);
			App();
			Login(Guid.NewGuid() + "@mail.example");
			MainManager.Instance.Difficulty = GameDifficulty.Hard;
			var rank = Ranking(kitId);
			Assert.True(Engine.RunUntil(() => rank.rowsParent.childCount > 0));
			var card = Card(MainManager.Instance.CurrentKit);
			var king = Scene<KitCardKing>();
			king.transform.SetParent(card.transform);
			// Two steps give the card and the king time to read the ranking.
			Engine.Step(2);
			Assert.True(king.kingContainer.activeSelf && !king.noKingContainer.activeSelf);
			Assert.Equal("Ana", king.nameLabel.text);
			Assert.Equal("1234 POINTS", king.scoreLabel.text);

			rank.normalToggle.isOn = true;
			Assert.True(Engine.RunUntil(() => rank.globalRankEmpty.activeSelf));
			// After Normal turns out to be empty, UpdateContent re-reads the ranking and the king
			// is swapped for the no-king view.
			card.UpdateContent();
			Assert.True(king.noKingContainer.activeSelf && !king.kingContainer.activeSelf);
		}
	}
}
