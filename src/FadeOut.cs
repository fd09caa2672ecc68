/*
 * Shows its Image and fades it out over 0.6 seconds, then destroys the GameObject. The first Start
 * clears the static wantsFade flag, so any later FadeOut in the same run destroys itself in Awake
 * without fading.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Image))]
public class FadeOut : MonoBehaviour
{
    Image image;
    static bool wantsFade = true;

    void Awake()
    {
        if(!wantsFade)
        {
            Destroy(gameObject);
            return;
        }

        image = GetComponent<Image>();
        image.enabled = true;
    }

    void Start()
    {
        wantsFade = false;

        image.DOFade(0, 0.6f).SetEase(Ease.InCubic)
        .OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
