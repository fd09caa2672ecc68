/*
 * Drives a progress bar that fills as a value between 0 and 1 and can then burn down over a set
 * time. Setting Progress tweens the value, and each frame UpdateProgress slides the foreground bar
 * to match it while UpdateBurn drains it during a burn. Burn starts the drain with sound and
 * particles and stores a callback that runs once the value drops below 0. Pause and resume events
 * from the level controller freeze and restart the burn's effects.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SpecialProgress : MonoBehaviour
{
	public static SpecialProgress Instance;

	public RectTransform foreground;
	public ParticleSystem particles;
	
	public bool isCompleted;
	
	[SerializeField, Range(0,1)]
	private float progress;
	private float burnSpeed;

	private float canvasWidth;

	private System.Action burnCompletion;
	private bool isBurning;
	private bool isBurningPaused;
	
	[SerializeField]
	private float hiddenOffset = 16;
	[SerializeField]
	private float filledOffset = 20;

	public float Progress
	{
		get { return progress; }
		set { SetProgressAnimated(value); }
	}
	
	void Start()
	{
		// Starts empty even if a progress value was serialized.
		progress = 0;
		AdjustBarSize();

        // Events
		if(LevelController.Instance != null)
		{
			LevelController.Instance.onPause += OnGamePause;
            LevelController.Instance.onResume += OnGameResume;
            
            if(LevelController.Instance.IsCalibrating)
				gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Called when the game is paused (focus lost)
	/// </summary>
	private void OnGamePause()
	{
		if(!isBurning)
			return;
		
		isBurningPaused = true;
		particles.Pause();
		AudioManager.Instance.PauseEffect(AudioManager.SPECIAL);
	}

	/// <summary>
	/// Called when the game is resumed (focus gained)
	/// </summary>
	private void OnGameResume()
	{
		if(!isBurning)
			return;
		
		isBurningPaused = false;
		particles.Play();
		AudioManager.Instance.ForcePlayEffect(AudioManager.SPECIAL, false);
	}

	void Update()
	{
		UpdateProgress();
		UpdateBurn();
	}

	void UpdateBurn()
	{
		if(!isBurning || isBurningPaused || LevelController.Instance.IsPaused)
			return;
		
		// Subtracts this frame's share of the burn from progress. burnSpeed is 1/duration, so a
		// full bar with a duration of 6.9 empties in about 6.9 seconds.
		float elapsed = progress -= burnSpeed * Time.deltaTime;
		
		// Finished
		if(elapsed < 0)
		{
			progress = 0;
			particles.Stop();
			
			if(burnCompletion != null)
				burnCompletion();
			
			isBurning = false;
			burnCompletion = null;
		}
		else
		{
			progress = elapsed;
		}
	}

	public void Burn(float duration, System.Action onComplete)
	{
		AudioManager.Instance.ForcePlayEffect(AudioManager.SPECIAL, false, true);
		particles.Play();
		
		isCompleted = false;
		burnSpeed = 1 / duration;
		burnCompletion = onComplete;
		isBurning = true;
	}

	private void SetProgressAnimated(float progress)
	{
		float target = Mathf.Clamp(progress, 0, 1);
		DOTween.To(() => this.progress, (val) => this.progress = val, target, 0.4f).SetEase(Ease.OutCubic);
	}

	void UpdateProgress()
	{
		if(foreground == null)
			return;
		
		Vector2 position = foreground.anchoredPosition;
		// While not completed, the full position reaches filledOffset further. With the defaults,
		// progress 1 lands at canvasWidth + 20, and at canvasWidth once completed.
		float fillDxOffset = canvasWidth + (isCompleted ? 0 : filledOffset);
		position.x = Mathf.Lerp(-hiddenOffset, fillDxOffset, progress);
		foreground.anchoredPosition = position;
	}

	// Adjust the size of the progress bar to fit the entire canvas
	private void AdjustBarSize()
	{
		Canvas canvas = GetComponentInParent<Canvas>();
		RectTransform canvasRect = canvas.GetComponent<RectTransform>();
		
		Vector2 size = foreground.sizeDelta;
		// The width matches the canvas width but is never below 750.
		size.x = Mathf.Max(750, canvasRect.sizeDelta.x);
		foreground.sizeDelta = size;
		
		canvasWidth = canvasRect.sizeDelta.x;
	}

	void OnDestroy()
	{
		if (LevelController.Instance == null)
			return;
		
		LevelController.Instance.onPause -= OnGamePause;
		LevelController.Instance.onResume -= OnGameResume;
	}
}
