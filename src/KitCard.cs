/*
 * Shows one kit as a card and handles choosing it. UpdateContent fills the labels and shows the
 * lock, price or premium parts; subscribers never see a kit as locked. Select either starts a
 * purchase with coins, which can lead to an ad, or loads the kit. Loading downloads the kit
 * through KitDownloader when needed, then sets MainManager's kits and moves to the "game" scene
 * unless the loading overlay was cancelled. kit must be set before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class KitCard : MonoBehaviour
{
	public RectTransform content;
	public Image background;
	public Text nameLabel;
	public Text priceLabel;
	public Text artistLabel;
	public Text songLabel;
	public TextMeshProUGUI scoreLabel;

	public GameObject lockedContainer;
	public GameObject priceContainer;
	public GameObject premiumContainer;
	public GameObject newContainer;

	public GameObject tryButton;

	[HideInInspector]
	public Kit kit;

    /// <summary>
    /// Set by the loading overlay's cancel button; checked once the download finishes.
    /// </summary>
    private bool loadingCancelled;

	// Use this for initialization
	void Start()
	{
		UpdateContent();
	}
  
    /// <summary>
    /// A rewarded ad is tried first and only counts when it was watched to success. An interstitial
    /// is the fallback, and otherwise an alert is shown.
    /// </summary>
    public void PlayWithAd()
    {
        if (AdsManager.Instance.IsRewardedReady)
        {
			AdsManager.Instance.ShowRewarded((success) => 
			{
                if (success)
                {
					DidWatchAd();
                }
			});
        }
        else if (AdsManager.Instance.IsInterstitialReady)
        {
            AdsManager.Instance.ShowInterstitial(DidWatchAd, true);
        }
        else
        {
            AlertManager.Instance
            .SetTitle(LanguageManager.GetTranslatedText("app_ad_not_available_title"))
            .SetMessage(LanguageManager.GetTranslatedText("app_ad_not_available_message"))
            .SetButtonTrue(null)
            .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close"))
            .Show();
        }
    }

    private void DidWatchAd()
    {
		// Loads the kit without setting IsPurchasedLocal, so the kit stays locked on the card.
		Analytics.UnlockKitWithAd(kit);
        LoadKit();
    }

	public void UpdateContent()
	{
		nameLabel.text = kit.Name.ToUpper();
		artistLabel.text = kit.AuthorName;
		songLabel.text = kit.MusicTitle;

		if (kit.IsPremium)
		{
			priceLabel.text = LanguageManager.GetTranslatedText("app_kits_premium").ToUpper();
		}
		else
		{
			priceLabel.text = kit.Price.ToString();
		}

		// A subscription overrides the kit's own lock state.
		bool isLocked = kit.IsLocked && !IAPManager.Instance.IsSubscribed;

		lockedContainer.SetActive(isLocked);
        SetColor(kit.ColorBackground);
		newContainer.SetActive(kit.IsNew);
        tryButton.SetActive(isLocked);
        scoreLabel.gameObject.SetActive(!isLocked);

		// Filled even when the score label is hidden.
		scoreLabel.text = kit.HighestScore.ToScoreString();

		if(isLocked)
		{
            // While locked, exactly one of the premium or price containers is shown.
            premiumContainer.SetActive(false);
            priceContainer.SetActive(false);
            if (kit.IsPremium)
            {
                premiumContainer.SetActive(true);
            }
            else 
            {
                priceContainer.SetActive(true);
            }
		}

		// The true argument also finds the king panel when it is inactive.
		KitCardKing king = GetComponentInChildren<KitCardKing>(true);
		if (king != null)
		{
			king.kit = kit;
			king.UpdateContainers();
		}
	}

    private void SetColor(Color color)
    {
        background.color = color;
		nameLabel.color = color;
    }
    
    private void AskToPurchaseKit()
	{
        TryToPurchaseKit();
	}

    private void TryToPurchaseKit()
    {
        // With too few coins an alert offers an ad that plays the kit through PlayWithAd.
        // Otherwise the price is taken and the kit is marked bought. It is not loaded; the player
        // has to select it again.
        if(CoinsController.Instance.coins < kit.Price)
        {
			AlertManager.Instance
			.SetTitle(LanguageManager.GetTranslatedText("app_not_enough_coins"))
			.SetMessage(LanguageManager.GetTranslatedText("app_not_enough_coins_watch_ad"))
			.SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close"))
			.SetButtonTrue(LanguageManager.GetTranslatedText("app_watch_ad"), PlayWithAd)
			.Show();
            
        }
        else
        {
            kit.IsPurchasedLocal = true;
            CoinsController.Instance.AddCoins(-kit.Price, true);
            UpdateContent();
        }
    }

	public void Select()
	{
        if (kit.IsLocked && !IAPManager.Instance.IsSubscribed)
        {
			AskToPurchaseKit();
			return;
		}

        LoadKit();
	}

    private void LoadKit()
    {
		loadingCancelled = false;
        var description = LanguageManager.GetTranslatedText("app_kits_downloading_kit");
        // The overlay only appears for a download. Cancel only sets the flag; the download keeps
        // running.
        if (!kit.IsDownloaded)
        {
            LoadingController.Instance.Show(description, true, () => loadingCancelled = true);
			KitDownloader.Instance.DownloadKit(kit, (success) =>
			{
				LoadingController.Instance.Hide();
                if (success)
                {
					OnLoadKitSuccess();
                }
                else
                {
					OnLoadKitFailed();
				}
				
			});
        }
        else 
        {
			OnLoadKitSuccess();
        }
    }

	private void OnLoadKitSuccess()
	{
		// These run even after a cancel; only the scene change is skipped.
		kit.IsNew = false;
		MainManager.Instance.CurrentKit = kit;
		MainManager.Instance.GameKit = kit;  
        if (loadingCancelled)
		{
			return;
        }
		Initiate.TilesTransition("game");
	}

	private void OnLoadKitFailed()
	{
		// The download callback has already hidden the overlay; Hide does nothing when nothing is
		// showing.
		LoadingController.Instance.Hide();
		AlertManager.Instance
			.SetTitle(LanguageManager.GetTranslatedText("app_kits_download_failed_title"))
			.SetMessage(LanguageManager.GetTranslatedText("app_kits_download_failed_message"))
			.SetButtonTrue(null)
			.SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_close"))
			.Show();
	}
}
