/*
 * Fades its sprite in and out over half a second, switching the object on before a fade-in and off
 * after a fade-out.
 */
using DG.Tweening;
using UnityEngine;

public class SpecialBackground : MonoBehaviour
{
	private SpriteRenderer spriteRenderer;

	void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	// Fades the special background in
	public void Show()
	{
		gameObject.SetActive(true);

		// Killing first keeps an unfinished fade-out from switching the object off afterwards.
		spriteRenderer.DOKill();
		spriteRenderer.color = spriteRenderer.color.WithAlpha(0);
		spriteRenderer.DOFade(1, 0.5f).SetEase(Ease.InOutCubic);
	}

	// Fades the special background out
	public void Hide()
	{
		spriteRenderer.DOKill();
		spriteRenderer.DOFade(0, 0.5f).SetEase(Ease.InOutCubic).OnComplete(() =>
		{
			gameObject.SetActive(false);
		});
	}
}
