/*
 * Sets up a screen of buttons: the restore button shows only on iOS, and the other handlers push
 * an info scene or open the configured URLs.
 */
using UnityEngine;

public class RemoveAdsController : MonoBehaviour
{
    public GameObject restoreButton;

    public string termsURL;
    public string privacyURL;

    void Start()
    {
        bool isIos = Application.platform == RuntimePlatform.IPhonePlayer;
        restoreButton.SetActive(isIos);
    }

    public void ShowMoreInfo ()
    {
        SceneNavigation.Push ("RemoveAdsInfo");
    }

    public void clickTermsOfUseButton() {
        Application.OpenURL(termsURL);
    }

	public void clickPrivacyPolicyButton() {
        Application.OpenURL(privacyURL);
    }
}
