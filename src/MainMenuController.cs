using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    public RectTransform bookmark;

    public RectTransform buttonsParent;
    public RectTransform[] buttons;
    public GameObject signatureButton;
    public GameObject coinsButton;
    public GameObject newKitsBadge;
    public TextMeshProUGUI seasonLabel;
    public TextMeshProUGUI seasonDurationLabel;

    const string statsTimestampKey = "stats_timestamp";

    /// <summary>
    /// Static, so the value survives reloading the menu scene: the intro plays only on the first
    /// visit in a run, and later visits go straight to fetching stats.
    /// </summary>
    public static bool animates = true;

    public long StatsTimestamp
    {
        get { return UserPreferences.GetLong(statsTimestampKey, 0); }
        set { UserPreferences.SetLong(statsTimestampKey, value); }
    }

    void Start()
    {
        newKitsBadge.SetActive(false);

        UpdateButtons();
        // Must run after UpdateButtons, because it lays out only the children that are active at
        // that moment.
        DistributeButtonsVertically();

        // Opening the menu clears any kit left selected from a previous screen.
        MainManager.Instance.CurrentKit = null;

        if (animates)
        {
            AnimateIntro();
            animates = false;
        }
        else
        {
            StartCoroutine(UpdateStats());
        }

        // These lines run after UpdateStats has reached its first yield, so the labels are hidden
        // before any stats can arrive. UpdateStats fades them in later.
        seasonLabel.gameObject.SetActive(false);
        seasonLabel.alpha = 0;
        seasonDurationLabel.gameObject.SetActive(false);
        seasonDurationLabel.alpha = 0;
    }

    /// <summary>
    /// Called when the play button is pressed.
    /// </summary>
    public void PlayGame()
    {
        AudioManager.Instance.PlayEffect(AudioManager.BUTTON_CLICK, false);

        // A difficulty still at the enum default falls back to Hard.
        if (MainManager.Instance.Difficulty == default(GameDifficulty))
        {
            MainManager.Instance.Difficulty = GameDifficulty.Hard;
        }

        GoToKitsList();
    }

    void GoToKitsList()
    {
        // Clearing the flag here keeps the badge hidden after returning from the list until stats
        // report new kits again.
        KitsManager.Instance.HasNewKits = false;
        SceneNavigation.Push("Kits");
    }

    /// <summary>
    /// Called to show/hide the signature or coin button.
    /// </summary>
    void UpdateButtons()
    {
        signatureButton.SetActive(!IAPManager.Instance.IsSubscribed);
        coinsButton.SetActive(!IAPManager.Instance.IsSubscribed);

        UpdateNewKitsBadge();
    }

    /// <summary>
    /// Hits the API to get the global stats for the app.
    /// </summary>
    IEnumerator UpdateStats(float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        StatsData data = null;
        // The stored timestamp is sent with the request, and the one returned is kept for the next
        // call. If the callback is never invoked, data stays null.
        yield return API.GetStats(StatsTimestamp, (StatsData res) => 
        {
            data = res;
            StatsTimestamp = data.timestamp;
        });

        if (data == null) 
        {
            yield break; // skip if data unchanged.
        }

        KitsManager.Instance.HasNewKits = data.hasNewKits;
        UpdateNewKitsBadge();

        string seasonFormat = LanguageManager.GetTranslatedText("app_season_name");
        seasonLabel.text = string.Format(seasonFormat, data.currentSeason.number);
        seasonDurationLabel.text = data.currentSeason.endsIn.GetFormattedRankingDuration();

        // The fade-in runs only the first time. Later updates change the text without replaying
        // the fade.
        if (!seasonLabel.gameObject.activeSelf) 
        {
            seasonLabel.gameObject.SetActive(true);
            seasonDurationLabel.gameObject.SetActive(true);
            seasonLabel.DOFade(1, 0.5f);
            seasonDurationLabel.DOFade(1, 0.5f).SetDelay(0.1f);
        }
    }

    /// <summary>
    /// Shows/hides the little icon telling the user new kits were added
    /// since his last kits list refresh.
    /// </summary>
    void UpdateNewKitsBadge()
    {
        newKitsBadge.SetActive(KitsManager.Instance.HasNewKits);
    }

    /// <summary>
    /// Hides the signature and coin buttons.
    /// </summary>
    public void HiddeButtonsMenu()
    {
        signatureButton.SetActive(false);
        coinsButton.SetActive(false);
    }

    /// <summary>
    /// Animates the intro of the scene.
    /// </summary>
    public void AnimateIntro()
    {
        bookmark.anchoredPosition = Vector2.zero;
        // Buttons start sliding in at 0.6s, just before the 0.8s bookmark drop ends.
        bookmark.DOAnchorPosY(-606, 0.8f).SetEase(Ease.OutBack);

        float delay = 0.6f;

        // Delays are 0.6, 0.8, 1.0 s and so on. An inactive button is skipped but still takes up
        // its 0.2s slot.
        foreach (var button in buttons)
        {
            AnimateButton(button, delay);
            delay += 0.2f;
        }

        // update the stats at the end.
        StartCoroutine(UpdateStats());
    }

    /// <summary>
    /// Animates a button in, after the given delay.
    /// </summary>
    void AnimateButton(RectTransform button, float delay)
    {
        if (!button.gameObject.activeSelf) { return; }

        // The button starts 800 units off to the right and slides back to x = 0, keeping its y.
        button.anchoredPosition = new Vector2(800, button.anchoredPosition.y);

        var seq = DOTween.Sequence();
        seq.AppendInterval(delay);
        seq.Append(button.DOAnchorPosX(0, 0.6f).SetEase(Ease.OutCubic));
        seq.Play();
    }

    /// <summary>
    /// Distribute the buttons vertically while hiding the disabled ones.
    /// </summary>
    [ContextMenu("Distribute Buttons Vertically")]
    void DistributeButtonsVertically()
    {
        // only get the active buttons
        List<RectTransform> activeButtons = new List<RectTransform>();

        // This reads buttonsParent's children, not the buttons array, so the layout follows the
        // hierarchy order.
        for (int i = 0; i < buttonsParent.childCount; i++)
        {
            Transform button = buttonsParent.GetChild(i);
            if (button.gameObject.activeSelf)
            {
                activeButtons.Add(button as RectTransform);
            }
        }

        float spacing = 136;
        float fullHSize = spacing * activeButtons.Count;
        // The stack is centred on the parent's origin. For 3 active buttons: 136 * 3 = 408, fillY
        // = 204 - 68 = 136, giving y = 136, 0, -136.
        float fillY = fullHSize * 0.5f - spacing * 0.5f;

        for (int i = 0; i < activeButtons.Count; i++)
        {
            RectTransform button = activeButtons[i];
            button.anchoredPosition = new Vector2(button.anchoredPosition.x, fillY - i * spacing);
        }

    }
}
