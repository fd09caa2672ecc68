/*
 * Alternates between two feature animations under a main animator. Start shows Animation1 with its
 * caption. When the current animation ends, Showing1 flips, mainAnimator receives "Transition",
 * and the caption fades out, switches to the other animation's key and fades back in.
 * OnTransitionUpdateContent swaps which animation object is active and triggers "Start" on the
 * newly current one.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using static Ez.Msg.EzMsg;

public class RemoveAdsAnimationsController : MonoBehaviour, IAnimationWrapper
{
    public Animator mainAnimator;
    public Animator Animation1;
    public Animator Animation2;

    public TextMeshProUGUI featureText;

    public bool Showing1;

    public Animator CurrentAnimator
    {
        get { return Showing1 ? Animation1 : Animation2; }
    }

    // Start is called before the first frame update
    void Start()
    {
        Showing1 = true;
        UpdateText();
        UpdateAnimationsVisibility();
    }

    public IEnumerable OnAnimationEnd()
    {
        // Flipping first means UpdateText, run between the two fades, shows the caption of the
        // next animation.
        Showing1 = !Showing1;

        mainAnimator.SetTrigger("Transition");

        Sequence seq = DOTween.Sequence();
        // The fade-out takes 0.2 s, then the text changes, then a 0.3 s fade-in follows.
        seq.Append(featureText.DOFade(0f, 0.2f).SetEase(Ease.OutCubic));
        seq.AppendCallback(UpdateText);
        seq.Append(featureText.DOFade(1f, 0.3f).SetEase(Ease.InOutCubic));
        seq.Play();

        yield return null;
    }

    private void UpdateText()
    {
        RemoveAdsAnimation controller = CurrentAnimator.GetComponent<RemoveAdsAnimation>();
        // The caption is the translated key of the current animator's RemoveAdsAnimation, in upper
        // case.
        var upperCaptionString = LanguageManager.GetTranslatedText(controller.LocalizationKey).ToUpper();

        featureText.text = upperCaptionString;
    }

    private void UpdateAnimationsVisibility()
    {
        // Exactly one of the two animations is active at a time.
        Animation1.gameObject.SetActive(Showing1);
        Animation2.gameObject.SetActive(!Showing1);
    }

    public void OnTransitionUpdateContent()
    {
        UpdateAnimationsVisibility();
        CurrentAnimator.SetTrigger("Start");
    }
}
