using DG.Tweening;
using UnityEngine;

public class SpecialButton : MonoBehaviour
{
	void Start()
	{
		// The button stays hidden while calibrating.
		if(LevelController.Instance.IsCalibrating)
			gameObject.SetActive(false);
	}

	// Displays the button in the scren
	public void Show()
	{
		gameObject.SetActive(true);

		RectTransform rectTransform = transform as RectTransform;
		// Slides in to y 166 over 0.6 s.
		rectTransform.DOAnchorPosY(166, 0.6f).SetEase(Ease.OutCubic);

	}

	// Hides the button from the screen
	public void Hide()
	{
		RectTransform rectTransform = transform as RectTransform;
		// Deactivated only after the slide to -160 finishes, so the exit animation stays visible.
		rectTransform.DOAnchorPosY(-160, 0.6f).SetEase(Ease.OutCubic).OnComplete(() =>
		{
			gameObject.SetActive(false);
		});
	}
}
