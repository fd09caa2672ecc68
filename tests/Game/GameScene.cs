/*
 * Builds a playable game scene for tests. DownloadKit turns short tile strings into kit JSON, puts
 * it on the test server and downloads it through KitDownloader. Build then creates the app-wide
 * managers on one object, sets MainManager's difficulty and game kit, and wires the level, the pad
 * track, four input columns, the special bar and button, the combo text and, when calibrating, the
 * calibration sliders. Tests pass DownloadKit's kit to Build and then drive play through WaitFor
 * and RunToEnd, which step the engine while polling the live pads and the level's game-over event.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
	/// <summary>The "game" scene as the game joins it, over the app's managers, playing a kit downloaded from the server.</summary>
	public class GameScene
	{
		/// <summary>
		/// The kit passed to Build; tests read its highest score and best perfect ratio after a
		/// run.
		/// </summary>
		public Kit Kit;
		public LevelController Level;
		public PadsManager Pads;
		public SpecialManager Special;
		/// <summary>
		/// The same SpecialProgress is also set as Special.progressBar, so tests watch the bar that
		/// the manager fills.
		/// </summary>
		public SpecialProgress Bar;
		public TrackColumn[] Columns;
		public PerfectComboText Combo;
		/// <summary>
		/// Set only when Build is called with calibrating true, and null otherwise, like Raise.
		/// </summary>
		public CalibrationSlider Calibration;
		public CalibrationSliderButton Raise;

		/// <summary>A 120 bpm kit put on the server and downloaded; tiles "beat:position:column", one beat = 0.5 s.</summary>
		public static Kit DownloadKit(int id, int coins, params string[] tiles)
		{
			// Each tile is split on ':' into beat, position and column, so "5:2:3" becomes
			// {"color":"blue","beat":5,"position":2,"column":3}; a tile with fewer than three
			// parts throws, and the parts go into the JSON without escaping.
			string json = "{\"id\":" + id + ",\"name\":\"Test " + id + "\",\"colorBackground\":\"0;0;0\",\"bpm\":120,\"bpmMetronome\":120,\"speed\":1,\"coins\":" + coins
				+ ",\"tiles\":[" + string.Join(",", tiles.Select(t => t.Split(':')).Select(t =>
					"{\"color\":\"blue\",\"beat\":" + t[0] + ",\"position\":" + t[1] + ",\"column\":" + t[2] + "}")) + "]}";
			// The server gets the kit first so that the downloader below can fetch it by id.
			GameTest.Server.PutKit(json);
			// The local Kit is parsed from the same JSON, so its data matches the server copy.
			var kit = new Kit(JsonUtility.FromJson<KitData>(json));
			bool done = false;
			KitDownloader.Instance.DownloadKit(kit, ok => done = ok);
			// A failed download leaves done false, so the wait ends unmet and the exception names
			// the kit id.
			if (!Engine.RunUntil(() => done)) throw new Exception("kit " + id + " not downloaded");
			return kit;
		}

		/// <summary>The app's managers (as the first scenes leave them), then the game scene for the kit.</summary>
		public static GameScene Build(Kit kit, GameDifficulty difficulty = GameDifficulty.Hard, bool calibrating = false)
		{
			// All managers share one "App" object, and its KitsDataContainer stores under the
			// "kits" identifier.
			new GameObject("App", typeof(UserPreferences), typeof(MainManager), typeof(CoinsController), typeof(AudioManager),
				typeof(KitsDataContainer), typeof(KitsManager), typeof(LoginManager)).GetComponent<KitsDataContainer>().PathIdentifier = "kits";
			MainManager.Instance.Difficulty = difficulty;
			MainManager.Instance.GameKit = kit;

			var s = new GameScene { Kit = kit };
			s.Level = new GameObject("Level").AddComponent<LevelController>();
			// The level gets separate back and front music sources on its own object.
			s.Level.backMusic = s.Level.gameObject.AddComponent<AudioSource>();
			s.Level.frontMusic = s.Level.gameObject.AddComponent<AudioSource>();
			s.Level.calibrationMode = calibrating;

			var pad = Engine.Prefab("Pad");
			var p = pad.AddComponent<Pad>();
			pad.AddComponent<SpriteRenderer>();
			pad.AddComponent<BoxCollider2D>();
			p.pressEffect = Child("Effect", pad.transform).AddComponent<SpriteRenderer>();
			p.whitePad = Child("White", pad.transform).AddComponent<SpriteRenderer>();
			// One StyleSprite entry per Pad.Style value, each with only its style set.
			p.styleSprites = Enum.GetValues<Pad.Style>().Select(x => new Pad.StyleSprite { style = x }).ToArray();
			s.Pads = new GameObject("Track").AddComponent<PadsManager>();
			s.Pads.padPrefab = p;
			s.Pads.perfectArea = Child("Perfect", s.Pads.transform).transform;
			// The perfect line sits 4 units below the track origin; the opening test checks that
			// pads at perfect time are within 0.2 of it.
			s.Pads.perfectArea.localPosition = new Vector3(0, -4, 0);
			Child("Triggers", s.Pads.transform).AddComponent<TrackTriggers>();

			var canvas = new GameObject("Canvas", typeof(Canvas)).transform as RectTransform;
			canvas.sizeDelta = new Vector2(750, 1334);
			// Columns 0 to 3 take D, F, J and K in that order.
			KeyCode[] keys = { KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K };
			s.Columns = Enumerable.Range(0, 4).Select(i =>
			{
				var column = Child("Column" + i, canvas, typeof(BoxCollider2D), typeof(Image)).AddComponent<TrackColumn>();
				column.index = i;
				column.keyCode = keys[i];
				return column;
			}).ToArray();

			s.Bar = Child("SpecialBar", canvas).AddComponent<SpecialProgress>();
			s.Bar.foreground = Child("Foreground", s.Bar.transform).transform as RectTransform;
			s.Bar.particles = s.Bar.gameObject.AddComponent<ParticleSystem>();
			var button = Child("SpecialButton", canvas).AddComponent<SpecialButton>();
			// The special button starts inactive; a test expects it to show once the bar is full.
			button.gameObject.SetActive(false);
			s.Combo = Child("Combo", canvas).AddComponent<PerfectComboText>();
			s.Combo.comboText = Child("Count", s.Combo.transform).AddComponent<Text>();
			s.Combo.multiplierText = Child("Multiplier", s.Combo.transform).AddComponent<Text>();
			new GameObject("Shadow", typeof(SpriteRenderer), typeof(SpecialShadow));
			var background = new GameObject("SpecialBackground", typeof(SpriteRenderer)).AddComponent<SpecialBackground>();
			background.gameObject.SetActive(false);
			s.Special = new GameObject("Special").AddComponent<SpecialManager>();
			s.Special.button = button;
			s.Special.background = background;
			s.Special.progressBar = s.Bar;

			if (calibrating)
			{
				s.Calibration = Child("Calibration", canvas).AddComponent<CalibrationSlider>();
				s.Calibration.slider = Child("Slider", canvas).AddComponent<Slider>();
				s.Calibration.sugestionSlider = Child("Suggestion", canvas).AddComponent<Slider>();
				s.Raise = Child("Raise", canvas).AddComponent<CalibrationSliderButton>();
			}
			return s;
		}

		static GameObject Child(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			// worldPositionStays false keeps the child's local coordinates as given, whatever the
			// parent's transform.
			go.transform.SetParent(parent, false);
			foreach (var type in components) go.AddComponent(type);
			return go;
		}

		/// <summary>
		/// Queried afresh on each read, so it holds only the pads currently under the track object.
		/// </summary>
		public Pad[] LivePads { get { return Pads.GetComponentsInChildren<Pad>(); } }

		/// <summary>Steps until a pad of the tile is on the track and its perfect time is at most `early` seconds away.</summary>
		public Pad WaitFor(int tile, float early = 0)
		{
			Pad pad = null;
			// The pad is assigned inside the predicate so the one matched last is returned; a
			// negative early waits past perfect time, for example -0.1 means 0.1 s late.
			Engine.RunUntil(() => (pad = LivePads.FirstOrDefault(x => x.index == tile)) != null && pad.TimeToPerfect <= early);
			return pad;
		}

		public bool RunToEnd()
		{
			bool over = false;
			// Only a successful game over sets the flag, and each call adds another handler to the
			// event.
			Level.onGameOver += success => over = success;
			return Engine.RunUntil(() => over, 60);
		}
	}
}
