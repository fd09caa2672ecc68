using DG.Tweening;
using UnityEngine;

/// <summary>
/// Special mode: progress fills the bar, a full bar shows the button, and activation drains the bar
/// over specialDuration seconds.
/// </summary>
public class SpecialManager : MonoBehaviour
{
	public static SpecialManager Instance;

	public SpecialButton button;
	public SpecialBackground background;
	public SpecialProgress progressBar;

	public float specialDuration = 7;
	public TweenCallback onSpecialStart;
	public TweenCallback onSpecialFinish;

	[HideInInspector]
	public bool isSpecialActivated;

	[HideInInspector]
	private float progress;
	
	private int activationCount;

	public int ActivationCount
	{
		get { return activationCount; }
	}

	/// <summary>
	/// Set in Awake so other components can reach it from their Start.
	/// </summary>
	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		LevelController.Instance.onGameOver += OnGameOver;
		
		progress = 0;
		OnProgressUpdate();
	}

	/// <summary>
	/// Increments the special progress
	/// </summary>
	public void Increment(float amount)
	{
		// No progress builds up while the special is running.
		if(isSpecialActivated)
			return;
		
		progress += amount;
		OnProgressUpdate();
	}

	// Check for button trigger
	void Update()
	{
		// The Jump button activates the special as an alternative to the on-screen button, but
		// only while the bar is full.
		if (progressBar.isCompleted && Input.GetButtonDown("Jump"))
			Activate();
	}
	
	/// <summary>
	/// When the "progress" property changes, the interface will be updated
	/// </summary>
	private void OnProgressUpdate()
	{
		// Progress value has a minimum of 0 and a maximum of 1
		progress = Mathf.Clamp(progress, 0, 1);

		// Is the progress bar complete?
		bool isDone = progress >= 1;
		
		// The "special ready" sound is played only once, when going from non complete to complete state
		if(!progressBar.isCompleted && isDone)
			AudioManager.Instance.ForcePlayEffect(AudioManager.SPECIAL_READY, false);
		
		// Update the "ready" state and the progress bar
		progressBar.isCompleted = isDone;
		// This setter tweens the bar toward the value over 0.4 s instead of jumping.
		progressBar.Progress = progress;
		
		// Shows the button only when the progress is complete
		if(progressBar.isCompleted)
			button.Show();
	}
	
	/// <summary>
	/// Activates the special mode
	/// </summary>
	public void Activate()
	{
		// Ignored while already active or while input is locked.
		if(isSpecialActivated || LevelController.Instance.IsInputLocked)
			return;
		
		// Start the burn process
		progressBar.Burn(specialDuration - 0.1f, OnSpecialFinish);
		// The bar drains itself over specialDuration minus 0.1 s (6.9 s by default). The local
		// progress restarts at zero for the next fill.
		progress = 0;
		
		// Starts the special
		OnSpecialStart();
	}

	/// <summary>
	/// Called when the special starts
	/// </summary>
	private void OnSpecialStart()
	{
		// Counts every activation in this session of the component.
		activationCount++;
		
		isSpecialActivated = true;
		PadsManager.Instance.HighlightPads = true;

		SpecialShadow.Instance.Hide();
		background.Show();
		
		button.Hide();
		
		// Update the HUD
		PerfectComboText.Instance.UpdateMultiplierText();
		PerfectComboText.Instance.UpdateVisibility();
		
		if(onSpecialStart != null)
			onSpecialStart();
	}

	/// <summary>
	/// Called when the special mode ends
	/// </summary>
	private void OnSpecialFinish()
	{
		isSpecialActivated = false;
		PadsManager.Instance.HighlightPads = false;
		
		SpecialShadow.Instance.Show();
		background.Hide();

		// Update the HUD
		PerfectComboText.Instance.UpdateMultiplierText();
		PerfectComboText.Instance.UpdateVisibility();

		if(onSpecialFinish != null)
			onSpecialFinish();
	}

	void OnDestroy()
	{
		// LevelController may already be destroyed during teardown.
		if (LevelController.Instance != null)
			LevelController.Instance.onGameOver -= OnGameOver;

		// Cleared only if no newer instance has taken the slot.
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Called when the game finishes
	/// </summary>
	private void OnGameOver(bool success)
	{
		AudioManager.Instance.FadeOut(AudioManager.SPECIAL);
	}
}
