// The start of the game without Unity: this file does the engine's part and no more. It starts the game-server
// stand-in, registers what the scenes "Intro", "Kits" and "game" hold, loads the first scene, steps frames and
// taps like a player who logs in, opens the kit list and plays the first free kit (auto-play) to its end.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
	/// <summary>
	/// Returns the process exit code. It is 0 only when the level reported success through
	/// onGameOver, and 1 when the level failed or never reported.
	/// </summary>
	static int Main()
	{
		// Declared with using, so the server is disposed when Main returns, after the engine has
		// quit and the result is logged.
		using var server = new PadsServer.Server();
		server.Log = Console.Out;
		// The variable is set from Start's return value before the first scene loads, so code that
		// reads PADS_SERVER during the game finds it.
		Environment.SetEnvironmentVariable("PADS_SERVER", server.Start());
		// These are the same email and password that the Intro scene's Login button sends.
		server.AddAccount("Player", "player@pads.example", "drums");
		// Each run gets a new directory name ("N" writes the Guid as 32 hex digits with no
		// hyphens), so runs do not share what the engine keeps there.
		Engine.Reset(Path.Combine(Path.GetTempPath(), "pads-example-" + Guid.NewGuid().ToString("N")));
		// Each scene name is paired with the static method that builds that scene's objects.
		Engine.RegisterScene("Intro", Intro);
		Engine.RegisterScene("Kits", Kits);
		Engine.RegisterScene("game", Game);

		UnityEngine.SceneManagement.SceneManager.LoadScene("Intro");
		// A frame is stepped before the first tap so the Intro scene is in place when Tap looks up
		// "Login" by name.
		Engine.Step();
		Tap("Login");
		// Logging in is asynchronous, so frames are stepped until LoginManager reports it.
		Engine.RunUntil(() => LoginManager.Instance.IsLoggedIn);
		Tap("Play");
		// KitsController instantiates every card in one loop after its downloads finish, so a
		// first child under Cards means the whole list is there. Find is called twice because the
		// first call only guards against Cards not existing yet.
		Engine.RunUntil(() => GameObject.Find("Cards") != null && GameObject.Find("Cards").transform.childCount > 0);
		// First throws InvalidOperationException when no card's kit is free.
		KitCard card = GameObject.Find("Cards").GetComponentsInChildren<KitCard>().First(c => c.kit.Free);
		card.Select(); // the card's tap (a listener set on a prefab is not copied to its clones by the stand-in)
		bool? success = null;
		// LevelController sets Instance in Awake, so this wait ensures the game scene exists
		// before subscribing to it.
		Engine.RunUntil(() => LevelController.Instance != null);
		// success stays null until GameOver calls onGameOver with true or false.
		LevelController.Instance.onGameOver += ok => success = ok;
		// The second argument bounds the wait. LevelController's Update ends the level once
		// MusicTime passes the last tile's time plus endDelay.
		Engine.RunUntil(() => success != null, 120);
		// These extra frames after game over give coroutines started by GameOver, such as
		// API.SendScore when logged in, time to run before quitting.
		Engine.Step(60);
		Engine.Quit();

		// GameOver has already set HighestScore and BestPerfectRatio on this kit to the larger of
		// the stored and new values.
		Kit kit = MainManager.Instance.GameKit;
		Debug.Log($"Played \"{kit.Name}\": best score {kit.HighestScore}, best perfect ratio {kit.BestPerfectRatio:0.00}");
		// Comparing with true treats a null success, where no game over was seen, as failure.
		return success == true ? 0 : 1;
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so an absent or inactive name passes null to
	/// Engine.Click.
	/// </summary>
	static void Tap(string name) { Engine.Click(GameObject.Find(name)); }

	/// <summary>
	/// The GameObject constructor adds the components. SetParent with worldPositionStays false
	/// keeps the node's local transform as created, and a null parent leaves it at the scene root.
	/// </summary>
	static GameObject Node(string name, Transform parent = null, params Type[] components)
	{
		var go = new GameObject(name, components);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// wire runs right after AddComponent. On an inactive GameObject Unity delays Awake until
	/// activation, which is why the scene builders deactivate objects first: the fields set in wire
	/// are in place before Awake reads them.
	/// </summary>
	static T Add<T>(GameObject go, Action<T> wire) where T : Component
	{
		T component = go.AddComponent<T>();
		wire(component);
		return component;
	}

	/// <summary>The first scene: the persistent managers and the main menu.</summary>
	static void Intro()
	{
		// App stays inactive while its components are added and wired, so none of their Awake
		// methods run until SetActive(true) below.
		var app = new GameObject("App");
		app.SetActive(false);
		app.AddComponent<UserPreferences>();
		app.AddComponent<MainManager>();
		app.AddComponent<CoinsController>();
		app.AddComponent<AudioManager>();
		app.AddComponent<LoginManager>();
		app.AddComponent<KitsManager>();
		Add<KitsDataContainer>(app, c => c.PathIdentifier = "kits");
		Add<PurchasesDataContainer>(app, c => c.PathIdentifier = "purchases");
		Add<AdsManager>(app, a => a.androidConfig = new AdsConfig { BannerId = "banner", InterstitialId = "interstitial", RewardedId = "rewarded" });
		Add<AlertManager>(app, a =>
		{
			// AlertManager.Awake marks App with DontDestroyOnLoad, so the alert, as App's child,
			// survives scene loads with it.
			a.alert = Node("Alert", app.transform);
			a.titleLabel = Node("Title", a.alert.transform, typeof(Text)).GetComponent<Text>();
			a.messageLabel = Node("Message", a.alert.transform, typeof(Text)).GetComponent<Text>();
			a.buttonTrue = Node("Yes", a.alert.transform, typeof(Button));
			a.buttonTrueLabel = Node("Label", a.buttonTrue.transform, typeof(Text)).GetComponent<Text>();
			a.buttonFalse = Node("No", a.alert.transform, typeof(Button));
			a.buttonFalseLabel = Node("Label", a.buttonFalse.transform, typeof(Text)).GetComponent<Text>();
			// Yes calls ButtonClick(true) and No calls ButtonClick(false). Each hides the shown
			// alert and runs the matching action given when it was presented.
			a.buttonTrue.GetComponent<Button>().onClick.AddListener(() => a.ButtonClick(true));
			a.buttonFalse.GetComponent<Button>().onClick.AddListener(() => a.ButtonClick(false));
			// The alert stays hidden until Present activates it.
			a.alert.SetActive(false);
		});
		Add<LoadingController>(app, l =>
		{
			l.loadingPrefab = Engine.Prefab("Loading");
			l.loadingPrefab.AddComponent<Animator>();
			Add<LoadingCanvasController>(l.loadingPrefab, c =>
			{
				c.text = Node("Text", l.loadingPrefab.transform, typeof(Text)).GetComponent<Text>();
				c.cancelButton = Node("Cancel", l.loadingPrefab.transform, typeof(Button));
			});
		});
		// Activation runs each manager's Awake. AlertManager, CoinsController and KitsManager then
		// set Instance and keep App across scene loads.
		app.SetActive(true);

		var canvas = Node("Canvas");
		canvas.SetActive(false);
		var menu = Add<MainMenuController>(canvas, m =>
		{
			m.bookmark = (RectTransform)Node("Bookmark", canvas.transform).transform;
			m.buttonsParent = (RectTransform)Node("Buttons", canvas.transform).transform;
			// The array order fixes the roles: index 0 gets PlayGame below, 1 is the signature
			// button and 2 the coins button. Reordering the names changes which button does what.
			m.buttons = new[] { "Play", "Signature", "Coins" }.Select(n => (RectTransform)Node(n, m.buttonsParent, typeof(Button)).transform).ToArray();
			m.signatureButton = m.buttons[1].gameObject;
			m.coinsButton = m.buttons[2].gameObject;
			m.newKitsBadge = Node("NewKits", canvas.transform);
			m.seasonLabel = Node("Season", canvas.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
			m.seasonDurationLabel = Node("SeasonEnds", canvas.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
			m.buttons[0].GetComponent<Button>().onClick.AddListener(m.PlayGame);
		});
		// Sends the email and password registered on the server in Main.
		Node("Login", canvas.transform, typeof(Button)).GetComponent<Button>().onClick
			.AddListener(() => LoginManager.Instance.RequestEmailLogin("player@pads.example", "drums"));
		canvas.SetActive(true);
	}

	/// <summary>The kit list: a card prefab and the list it fills.</summary>
	static void Kits()
	{
		var card = Engine.Prefab("KitCard");
		var kitCard = Add<KitCard>(card, c =>
		{
			c.content = (RectTransform)card.transform;
			c.background = card.AddComponent<Image>();
			c.nameLabel = Node("Name", card.transform, typeof(Text)).GetComponent<Text>();
			c.priceLabel = Node("Price", card.transform, typeof(Text)).GetComponent<Text>();
			c.artistLabel = Node("Artist", card.transform, typeof(Text)).GetComponent<Text>();
			c.songLabel = Node("Song", card.transform, typeof(Text)).GetComponent<Text>();
			c.scoreLabel = Node("Score", card.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
			// These fields are set by name through reflection. GetField returns null for a name
			// that is not a public field of KitCard, and SetValue then throws.
			foreach (var f in new[] { "lockedContainer", "priceContainer", "premiumContainer", "newContainer", "tryButton" })
				typeof(KitCard).GetField(f).SetValue(c, Node(f, card.transform));
		});
		var list = new GameObject("Kits");
		list.SetActive(false);
		// cardsParent is the "Cards" node that Main waits on, and each kit's card is cloned from
		// kitCard into it.
		Add<KitsController>(list, k => { k.cardPrefab = kitCard; k.cardsParent = Node("Cards", list.transform).transform; });
		list.SetActive(true);
	}

	/// <summary>The game: the level with its music, the track of pads and four columns, the special bar and HUD.</summary>
	static void Game()
	{
		var level = new GameObject("Level");
		level.SetActive(false);
		Add<LevelController>(level, l =>
		{
			l.backMusic = level.AddComponent<AudioSource>();
			l.frontMusic = level.AddComponent<AudioSource>();
			// Main taps no column during the level, so the level is played with autoPlay on.
			l.autoPlay = true;
		});

		var pad = Engine.Prefab("Pad");
		pad.AddComponent<SpriteRenderer>();
		pad.AddComponent<BoxCollider2D>();
		var padScript = Add<Pad>(pad, p =>
		{
			p.pressEffect = Node("Effect", pad.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			p.whitePad = Node("White", pad.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			// Creates one StyleSprite for every Pad.Style value, each with only its style set.
			p.styleSprites = Enum.GetValues<Pad.Style>().Select(s => new Pad.StyleSprite { style = s }).ToArray();
		});
		var track = new GameObject("Track");
		track.SetActive(false);
		Add<PadsManager>(track, m =>
		{
			m.padPrefab = padScript;
			m.perfectArea = Node("Perfect", track.transform).transform;
			// The perfect area sits 4 units below the track's origin.
			m.perfectArea.localPosition = new Vector3(0, -4, 0);
		});
		Node("Triggers", track.transform, typeof(TrackTriggers));

		var canvas = (RectTransform)Node("Canvas", null, typeof(Canvas)).transform;
		canvas.sizeDelta = new Vector2(750, 1334);
		// wire runs inside Add before the loop advances, so each lambda reads the current i:
		// column 0 gets D, 1 gets F, 2 gets J and 3 gets K.
		KeyCode[] keys = { KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K };
		for (int i = 0; i < 4; i++)
			Add<TrackColumn>(Node("Column" + i, canvas, typeof(BoxCollider2D), typeof(Image)), c => { c.index = i; c.keyCode = keys[i]; });

		var bar = Node("SpecialBar", canvas);
		bar.SetActive(false);
		var progress = Add<SpecialProgress>(bar, p =>
		{
			p.foreground = (RectTransform)Node("Foreground", bar.transform).transform;
			p.particles = bar.AddComponent<ParticleSystem>();
		});
		var button = Node("SpecialButton", canvas);
		// The special button and the special background are left inactive. Only the objects in the
		// final loop are activated here.
		button.SetActive(false);
		var specialButton = button.AddComponent<SpecialButton>();
		var combo = Node("Combo", canvas);
		combo.SetActive(false);
		Add<PerfectComboText>(combo, c =>
		{
			c.comboText = Node("Count", combo.transform, typeof(Text)).GetComponent<Text>();
			c.multiplierText = Node("Multiplier", combo.transform, typeof(Text)).GetComponent<Text>();
		});
		new GameObject("Shadow", typeof(SpriteRenderer), typeof(SpecialShadow));
		var background = Node("SpecialBackground", null, typeof(SpriteRenderer));
		var specialBackground = background.AddComponent<SpecialBackground>();
		background.SetActive(false);
		var special = new GameObject("Special");
		special.SetActive(false);
		// SpecialManager is given the button, background and progress bar built above, all before
		// it is activated.
		Add<SpecialManager>(special, s => { s.button = specialButton; s.background = specialBackground; s.progressBar = progress; });

		// These objects are activated only after every reference is wired, so each Awake sees
		// complete fields. LevelController.Start then subscribes to PadsManager.Instance and
		// starts loading the kit's level.
		foreach (var go in new[] { track, level, bar, combo, special }) go.SetActive(true);
	}
}

