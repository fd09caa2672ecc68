using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class LevelController : MonoBehaviour
{
	public static LevelController Instance;

	public AudioSource backMusic;
	public AudioSource frontMusic;

	// Seconds of track shown before the music starts, and after the last tile before the end
	public float startDelay = 2;
	public float endDelay = 1;

	// Special progress given by a perfect hit (less for worse hits)
	public float specialIncrement = 0.05f;

	// Every pad is pressed at its perfect time
	public bool autoPlay;

	// The calibration scene's flag: no coins, no special, no score
	public bool calibrationMode;

	public Action onPause;
	public Action onResume;
	public Action<bool> onGameOver;

	private Kit kit;
	private float musicDelay;
	private float leadTime;
	private bool isMusicStarted;
	private bool isOver;
	private int padsCount;

	public LevelData Level { get; private set; }
	public bool IsPaused { get; private set; }
	public bool IsCalibrating { get { return calibrationMode; } }
	public bool IsInputLocked { get { return IsPaused || Level == null || isOver; } }

	public int Score { get; private set; }
	public int Hits { get; private set; }
	public int Perfects { get; private set; }
	public int PerfectCombo { get; private set; }
	public int Coins { get; private set; }

	public int Multiplier
	{
		get { return SpecialManager.Instance.isSpecialActivated ? 2 : 1; }
	}

	/// <summary>
	/// The music time (seconds) the pads follow: the back music's time less the calibration delay
	/// </summary>
	public float MusicTime
	{
		get { return (isMusicStarted ? backMusic.time : leadTime) - musicDelay; }
	}

	#region Unity Methods

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		PadsManager.Instance.onPadStart += OnPadStart;
		PadsManager.Instance.onPadFinish += OnPadFinish;

		RecalculateMusicDelay();
		StartCoroutine(LoadLevel());
	}

	void Update()
	{
		if (IsInputLocked)
			return;

		if (!isMusicStarted)
		{
			leadTime += Time.deltaTime;
			if (leadTime >= 0)
			{
				isMusicStarted = true;
				backMusic.Play();
				frontMusic.Play();
			}
		}

		if (MusicTime > Level.tiles.Last().time + endDelay)
			GameOver(true);
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
			Resume();
		else
			Pause();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
			Pause();
		else
			Resume();
	}

	void OnDestroy()
	{
		if (kit != null)
			kit.UnloadAssetBundle();

		if (Instance == this)
			Instance = null;
	}

	#endregion

	#region Level

	/// <summary>
	/// Loads the kit's level and music, then starts the track
	/// </summary>
	private IEnumerator LoadLevel()
	{
		kit = MainManager.Instance.GameKit;
		LevelData level = kit.LoadLevelData(!calibrationMode);

		yield return kit.LoadMusicAsync(Kit.MusicLayer.Back, clip => backMusic.clip = clip);
		yield return kit.LoadMusicAsync(Kit.MusicLayer.Front, clip => frontMusic.clip = clip);

		if (calibrationMode)
			Analytics.GameCalibrate();
		else
			Analytics.KitStart(kit);

		padsCount = level.tiles.Count(x => !x.isCoin);
		leadTime = -startDelay;
		Level = level;
	}

	/// <summary>
	/// Reads the calibration delay the music is heard with
	/// </summary>
	public void RecalculateMusicDelay()
	{
		musicDelay = UserPreferences.GetFloat("calibration", 0);
	}

	/// <summary>
	/// Ends the level: keeps the best results, sends the score and tells the listeners
	/// </summary>
	private void GameOver(bool success)
	{
		isOver = true;

		if (!calibrationMode)
		{
			float perfectRatio = padsCount == 0 ? 0 : (float)Perfects / padsCount;
			int stars = Mathf.RoundToInt(Mathf.Lerp(0, 5, perfectRatio));

			kit.HighestScore = Mathf.Max(kit.HighestScore, Score);
			kit.BestPerfectRatio = Mathf.Max(kit.BestPerfectRatio, perfectRatio);

			if (LoginManager.Instance.IsLoggedIn)
				StartCoroutine(API.SendScore(kit.Id, Score, perfectRatio, (int)MainManager.Instance.Difficulty));

			Analytics.KitEnd(kit, success, stars, Coins, Hits, false, SpecialManager.Instance.ActivationCount);
		}

		if (onGameOver != null)
			onGameOver(success);
	}

	#endregion

	#region Pause

	private void Pause()
	{
		if (IsPaused || isOver)
			return;

		IsPaused = true;
		backMusic.Pause();
		frontMusic.Pause();

		if (onPause != null)
			onPause();
	}

	private void Resume()
	{
		if (!IsPaused)
			return;

		IsPaused = false;
		if (isMusicStarted)
		{
			backMusic.Play();
			frontMusic.Play();
		}

		if (onResume != null)
			onResume();
	}

	#endregion

	#region Pads

	void OnPadStart(Pad pad)
	{
		pad.onPress += OnPadPress;
		pad.onMiss += OnPadMiss;
	}

	void OnPadFinish(Pad pad)
	{
		pad.onPress -= OnPadPress;
		pad.onMiss -= OnPadMiss;
	}

	/// <summary>
	/// Scores a pressed pad by its precision (coins give a coin)
	/// </summary>
	void OnPadPress(Pad pad)
	{
		if (pad.style == Pad.Style.Coin)
		{
			Coins++;
			CoinsController.Instance.AddCoins(1, false);
			AudioManager.Instance.PlayEffect(AudioManager.COIN);
			return;
		}

		PadHitPrecision precision = PadsManager.Instance.CalculatePadPrecision(pad);

		PerfectCombo = precision.IsPerfect ? PerfectCombo + 1 : 0;
		if (precision.IsPerfect)
			Perfects++;

		if (!precision.IsBad)
		{
			Hits++;
			Score += precision.score * Multiplier;
			frontMusic.volume = 1;
			ShowPressEffect(pad);

			if (!calibrationMode)
				SpecialManager.Instance.Increment(precision.satisfaction * specialIncrement);
		}

		PerfectComboText.Instance.UpdateVisibility();
	}

	/// <summary>
	/// A pad went by unpressed: the combo breaks and the front music is muted until the next hit
	/// </summary>
	void OnPadMiss(Pad pad)
	{
		if (pad.style == Pad.Style.Coin)
			return;

		PerfectCombo = 0;
		frontMusic.volume = 0;
		PerfectComboText.Instance.UpdateVisibility();
	}

	private void ShowPressEffect(Pad pad)
	{
		SpriteRenderer effect = pad.pressEffect;
		effect.gameObject.SetActive(true);
		effect.transform.DOScale(1.2f, 0.3f).SetEase(Ease.OutCubic);
		effect.DOFade(0, 0.3f).SetEase(Ease.OutCubic);
	}

	#endregion
}
