/*
 * A dimming sprite reached through a static instance, faded to its alpha or to clear in half a
 * second and switched off once clear.
 */
using DG.Tweening;
using UnityEngine;

public class SpecialShadow : MonoBehaviour
{
	public static SpecialShadow Instance;

	[Range(0, 1)]
	public float alpha = 0.6f;

	private SpriteRenderer spriteRenderer;

	void Awake()
	{
		Instance = this;
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	// Darkens the track again after the special
	public void Show()
	{
		gameObject.SetActive(true);

		// Stops a running Hide, so that its completion cannot switch the object off after this
		// Show.
		spriteRenderer.DOKill();
		spriteRenderer.DOFade(alpha, 0.5f).SetEase(Ease.InOutCubic);
	}

	// Clears the shadow while the special runs
	public void Hide()
	{
		spriteRenderer.DOKill();
		spriteRenderer.DOFade(0, 0.5f).SetEase(Ease.InOutCubic).OnComplete(() =>
		{
			gameObject.SetActive(false);
		});
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
