/*
 * Sits on each feature animation. AnimationWrapper delivers OnAnimationEnd here, and this
 * component forwards it to the handlers on RemoveAdsAnimationController; LocalizationKey supplies
 * that animation's caption.
 */
using System.Collections;
using UnityEngine;
using static Ez.Msg.EzMsg;

public class RemoveAdsAnimation : MonoBehaviour, IAnimationWrapper
{
    public GameObject RemoveAdsAnimationController;

    public string LocalizationKey = string.Empty;

    Animator _animator;

    public Animator Animator
    {
        // GetComponent runs on first access and the result is reused afterwards.
        get { return _animator ?? (_animator = GetComponent<Animator>()); }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    public IEnumerable OnAnimationEnd()
    {
        RemoveAdsAnimationController.Send<IAnimationWrapper>(a => a.OnAnimationEnd());
        yield break;
    }
}
