/*
 * Season rewards screen. Each price label first shows translated loading text, then the current
 * season (index 0) is fetched and its number and start and end dates fill the labels. A failed
 * fetch leaves the labels as they are.
 */
using UnityEngine;
using TMPro;

public class SeasonRewardsController : MonoBehaviour
{
  public TranslateText seasonLabel;
  public TranslateText seasonDurationLabel;
  
  public TextMeshProUGUI[] prices;

  void Start()
  {
    foreach (TextMeshProUGUI label in prices)
    {
      label.text = LanguageManager.GetTranslatedText("app_generic_loading");
    }

    UpdateSeason();
  }

  void UpdateSeason()
  {
    // Index 0 asks for the current season, as page 1 does in SeasonRankController.
    StartCoroutine(API.GetSeasonRanking(0, OnGetSeasonRanking, OnGetSeasonRankingFailed));
  }

  void OnGetSeasonRanking(SeasonRankingData data)
  {
    seasonLabel.arguments = new [] { data.season.number.ToString() };
    seasonDurationLabel.arguments = new [] 
    {
      data.season.StartDate.ToDayMonthString(),
      data.season.EndDate.ToDayMonthString(),
    };

    // UpdateText re-renders the translations with the new arguments.
    seasonLabel.UpdateText();
    seasonDurationLabel.UpdateText();
  }

  void OnGetSeasonRankingFailed(APIError error)
  {
  }

  public void PopScene()
  {
    // Plays the click sound, then returns to the previous scene.
    AudioManager.Instance.PlayEffect(AudioManager.BUTTON_CLICK);
    SceneNavigation.Pop();
  }
}
