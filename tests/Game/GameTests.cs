/*
 * Plays generated kits through GameScene and checks scoring, the timing window, difficulty
 * filtering, the special bar, focus and pause handling, calibration and auto-play. Each test
 * downloads a kit under its own id, builds the scene, and steps the engine by waiting for pads to
 * reach set times before pressing keys or columns. Scores are checked as exact point totals.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
	public class GameTests : GameTest
	{
		/// <summary>
		/// One tile per beat at position 0, columns cycling by beat modulo 4, so Beats(3, 4) gives
		/// "3:0:3", "4:0:0", "5:0:1" and "6:0:2".
		/// </summary>
		static string[] Beats(int from, int count) { return Enumerable.Range(from, count).Select(b => b + ":0:" + b % 4).ToArray(); }

		[Fact]
		public void PlayingAKit_ScoresThePressesKeepsTheBestAndRanksTheScore()
		{
			Server.AddAccount("Drummer", "drummer@pads.example", "secret");
			// One tile per column on beats 3 to 6, which is 0.5 s apart at the kit's 120 bpm.
			var s = GameScene.Build(GameScene.DownloadKit(9170, 0, "3:0:0", "4:0:1", "5:0:2", "6:0:3"));
			bool loggedIn = false;
			LoginManager.Instance.RequestEmailLogin("drummer@pads.example", "secret", ok => loggedIn = ok);
			Assert.True(Engine.RunUntil(() => loggedIn, 5));

			for (int i = 0; i < 4; i++)
			{
				Pad pad = s.WaitFor(i);
				Assert.InRange(pad.transform.localPosition.y - s.Pads.perfectArea.localPosition.y, -0.2f, 0.2f);
				// Pads centre on their column: (i - 1.5) puts columns 0 to 3 at -1.5, -0.5, 0.5
				// and 1.5 column widths.
				Assert.Equal((i - 1.5f) * s.Pads.columnWidth, pad.transform.localPosition.x, 3);
				// Even columns are hit by key and odd ones by pointer, so both inputs are scored.
				if (i % 2 == 0) Engine.PressKey(s.Columns[i].keyCode);
				else Engine.PointerDown(s.Columns[i].gameObject);
			}
			Assert.True(s.RunToEnd());

			// Four perfect presses give 400, which matches the 100 per perfect pad in the
			// auto-play test.
			Assert.Equal(400, s.Level.Score);
			Assert.Equal(400, s.Kit.HighestScore);
			Assert.Equal(1f, s.Kit.BestPerfectRatio);
			Assert.Contains(FirebaseAnalytics.Logged, e => e.name == "kit_end");
			Engine.Step(5);
			RankingData ranking = null;
			// The ranking must hold the logged-in account's score for this kit on Hard.
			s.Level.StartCoroutine(API.GetGlobalRanking(9170, (int)GameDifficulty.Hard, r => ranking = r));
			Assert.True(Engine.RunUntil(() => ranking != null, 5));
			Assert.Equal(400, ranking.userScore.score.score);
		}

		[Fact]
		public void PressingTooEarlyDoesNothing_LateScoresLess_AndAPadGoneByIsAMiss()
		{
			var s = GameScene.Build(GameScene.DownloadKit(9171, 0, "3:0:0", "5:0:1"));
			// A press 0.5 s before perfect time is ignored and leaves the pad unpressed.
			Pad first = s.WaitFor(0, 0.5f);
			Engine.PointerDown(s.Columns[0].gameObject);
			Assert.False(first.wasPressed);

			// The same pad pressed 0.1 s late still counts but scores only 50.
			s.WaitFor(0, -0.1f);
			Engine.PointerDown(s.Columns[0].gameObject);
			Assert.True(first.wasPressed);
			Assert.Equal(50, s.Level.Score);

			// By 0.25 s past perfect, the unhit second pad is already flagged as pressed and the
			// front music is silenced; a press after that adds nothing.
			Pad second = s.WaitFor(1, -0.25f);
			Assert.True(second.wasPressed);
			Assert.Equal(0, s.Level.frontMusic.volume);
			Engine.PointerDown(s.Columns[1].gameObject);
			Assert.Equal(50, s.Level.Score);
		}

		[Fact]
		public void OnEasyOnlyOnBeatTilesCome_AndASubscriberGetsNoCoins()
		{
			_ = IAPManager.Instance;
			// Three of the five tiles are at position 0 (beats 3, 4 and 6), and the kit carries 3
			// coins.
			var kit = GameScene.DownloadKit(9172, 3, "3:0:0", "3:4:1", "4:0:2", "5:2:3", "6:0:1");
			// The subscription receipt comes before Build, so the level is set up for a subscriber
			// and places no coin tiles.
			UnityPurchasing.GiveReceipt(IAPManager.SUBSCRIPTION_MONTH);
			var s = GameScene.Build(kit, GameDifficulty.Easy);
			Engine.RunUntil(() => s.Level.Level != null, 5);

			Assert.Equal(new[] { 3, 4, 6 }, s.Level.Level.tiles.Select(t => t.beat));
			Assert.DoesNotContain(s.Level.Level.tiles, t => t.isCoin || t.position != 0);
		}

		[Fact]
		public void AFullSpecialBarIsAnnounced_AndActivatingItDoublesTheScoreForItsDuration()
		{
			var s = GameScene.Build(GameScene.DownloadKit(9180, 0, Beats(3, 24)));
			s.Level.autoPlay = true;
			// A larger bar increment and a 2 s special keep the test short.
			s.Level.specialIncrement = 0.5f;
			s.Special.specialDuration = 2;
			Assert.True(Engine.RunUntil(() => s.Bar.isCompleted));
			Assert.True(AudioManager.Instance.IsPlaying(AudioManager.SPECIAL_READY));
			Assert.True(s.Special.button.gameObject.activeSelf);

			Engine.PressKey(KeyCode.Space);
			Engine.Step();
			Assert.True(s.Special.isSpecialActivated);
			Assert.All(s.LivePads, p => Assert.True(p.isHighlighted));
			Assert.Equal("x2", s.Combo.multiplierText.text);
			int score = s.Level.Score;
			Engine.RunUntil(() => s.Level.Score > score);
			// While the special is active, a scoring press adds 200 instead of 100.
			Assert.Equal(200, s.Level.Score - score);

			// The special lasts 2 s, so a limit of 3 leaves room for it to end.
			Assert.True(Engine.RunUntil(() => !s.Special.isSpecialActivated, 3));
			Assert.Equal("x1", s.Combo.multiplierText.text);
			// Once the special ends, only pads already pressed may stay highlighted.
			Assert.DoesNotContain(s.LivePads, p => p.isHighlighted && !p.wasPressed);
			score = s.Level.Score;
			Engine.RunUntil(() => s.Level.Score > score);
			Assert.Equal(100, s.Level.Score - score);
		}

		[Fact]
		public void LosingFocusPausesMusicPadsAndTheSpecialBurn_RegainingItResumes()
		{
			var s = GameScene.Build(GameScene.DownloadKit(9190, 0, Beats(3, 16)));
			s.Level.autoPlay = true;
			s.Level.specialIncrement = 1;
			Engine.RunUntil(() => s.Bar.isCompleted);
			Engine.PressKey(KeyCode.Space);
			Engine.Step(30);

			Engine.SendFocus(false);
			Pad pad = s.LivePads.Last();
			// Music time, the last pad's height and the bar progress are recorded so that 60
			// unfocused steps can be shown to change none of them.
			float time = s.Level.MusicTime, y = pad.transform.localPosition.y, progress = s.Bar.Progress;
			Engine.Step(60);
			Assert.True(s.Level.IsInputLocked);
			Assert.False(s.Level.backMusic.isPlaying);
			Assert.False(AudioManager.Instance.IsPlaying(AudioManager.SPECIAL));
			Assert.Equal(time, s.Level.MusicTime);
			Assert.Equal(y, pad.transform.localPosition.y);
			Assert.Equal(progress, s.Bar.Progress);

			Engine.SendFocus(true);
			Engine.Step(30);
			Assert.False(s.Level.IsInputLocked);
			Assert.True(AudioManager.Instance.IsPlaying(AudioManager.SPECIAL));
			// Thirty steps after focus returns advance the music by 0.5 s, with none of the paused
			// time counted.
			Assert.Equal(time + 0.5f, s.Level.MusicTime, 2);
			Assert.True(pad.transform.localPosition.y < y);
			Assert.True(s.Bar.Progress < progress);

			Engine.SendPause(true); // the app sent to the background
			Assert.True(s.Level.IsPaused && !s.Level.backMusic.isPlaying);
			Engine.SendPause(false);
			Assert.True(!s.Level.IsPaused && s.Level.backMusic.isPlaying);
		}

		[Fact]
		public void CalibrationSuggestsTheDelayOfTheLastPresses_AndMovingItShiftsTheMusicAndIsKept()
		{
			var s = GameScene.Build(GameScene.DownloadKit(9200, 3, Beats(3, 8)), calibrating: true);
			var delays = new List<float>();
			for (int i = 0; i < 7; i++)
			{
				// Pads are hit 0.03 to 0.09 s before perfect time, each recorded as a delay of
				// 0.285 minus the time left.
				Pad pad = s.WaitFor(i, 0.03f + i * 0.01f);
				delays.Add(0.285f - pad.TimeToPerfect);
				Engine.PointerDown(s.Columns[pad.column].gameObject);
			}
			// The suggestion is the mean of the last five delays over 0.4, so the first two
			// presses are ignored and a 0.4 s delay fills the slider.
			Assert.Equal(delays.Skip(2).Average() / 0.4f, s.Calibration.sugestionSlider.value, 4);
			Assert.DoesNotContain(s.Level.Level.tiles, t => t.isCoin);

			Engine.PointerDown(s.Raise.gameObject);
			Engine.Step(60);
			Engine.PointerUp(s.Raise.gameObject);
			// Holding Raise for 60 steps moves the delay to 0.295, which is saved under
			// "calibration" and puts music time that far behind the audio time.
			Assert.Equal(0.295f, s.Calibration.delay, 3);
			Assert.Equal(s.Calibration.delay, UserPreferences.GetFloat("calibration"));
			Assert.Equal(-s.Calibration.delay, s.Level.MusicTime - s.Level.backMusic.time, 4);

			s.Calibration.SetDelay(0.55f);
			// A delay of 0.55 is held at 0.4, both when stored and when applied.
			Assert.Equal(0.4f, UserPreferences.GetFloat("calibration"));
			Assert.Equal(-0.4f, s.Level.MusicTime - s.Level.backMusic.time, 4);
		}

		[Fact]
		public void AutoPlayHitsEveryPadPerfectly_AndCatchesTheCoins()
		{
			var s = GameScene.Build(GameScene.DownloadKit(9210, 3, Beats(3, 12)));
			s.Level.autoPlay = true;
			Assert.True(s.RunToEnd());

			// Coin tiles exist only because the kit has coins; auto-play catches every one, and 12
			// perfect pads give 1200.
			int coins = s.Level.Level.tiles.Count(t => t.isCoin);
			Assert.True(coins > 0);
			Assert.Equal(coins, CoinsController.Instance.coins);
			Assert.Equal(12, s.Level.Perfects);
			Assert.Equal(1200, s.Level.Score);
			Assert.Equal(1f, s.Kit.BestPerfectRatio);
		}
	}
}
