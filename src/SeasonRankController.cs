/*
 * Turns a RankController into a season leaderboard. Awake injects OnRequestRanking, so fetches go
 * to API.GetSeasonRanking with page - 1 as the index: page 1 is the current season and higher
 * pages are older. Each response rebuilds the page indicators from seasonCount and fills the
 * season labels. Navigation clamps the page, shows placeholder dates, refreshes the indicators and
 * buttons, and asks RankController for new content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SeasonRankController : MonoBehaviour
{
  public static SeasonRankController Instance;

  public RankController rankController;

  public TranslateText seasonLabel;
  public TranslateText seasonDurationLabel;

  [Header("Pagination")]
  public Transform pagesContainer;
  public GameObject pagePrefab;

  [Header("Navigation")]
  public Button previousButton;
  public Button nextButton;

  int currentSeason;
  int page = 1;
  public int Page { get { return page; } }
  int pageCount = 1;

  void Awake()
  {
    Instance = this;

    // Set in Awake so it is in place before RankController's Start makes its first request.
    rankController.onRequestRanking = OnRequestRanking;
  }

  void Start()
  {
    SetPageCount(1);
  }

  void UpdateRanking()
  {
    rankController.UpdateContent();
  }

  #region Navigation

  /// <summary>
  /// Previous moves to a higher page number, that is an older season; Next moves toward page 1.
  /// </summary>
  public void PreviousSeason()
  {
    SetCurrentPage(page + 1);
  }

  public void NextSeason()
  {
    SetCurrentPage(page - 1);
  }

  void UpdateNavigationButtons()
  {
    // Next is disabled on page 1 and Previous on the last page.
    nextButton.interactable = page != 1;
    previousButton.interactable = page != pageCount;
  }

  public void SetCurrentPage(int page)
  {
    int min = 1;
    int max = pageCount;
    int clampedPage = Mathf.Clamp(page, min, max);

    // Clamping can make a request equal the current page, and then nothing happens.
    if (clampedPage == this.page)
    {
      return;
    }
    
    this.page = clampedPage;

    // With currentSeason 12, page 3 is labelled season 10; currentSeason is set only by a page 1
    // response.
    seasonLabel.arguments = new []{ (currentSeason - page + 1).ToString() };
    seasonLabel.UpdateText();
    
    // Dates show placeholders until the new page's response arrives.
    UpdateInterface(null);
    UpdateNavigationButtons();

    SeasonRankPageIndicator[] pages = pagesContainer.GetComponentsInChildren<SeasonRankPageIndicator>();
    
    foreach (SeasonRankPageIndicator p in pages)
    {
      p.UpdateContent();
    }

    UpdateRanking();
  }

  #endregion

  #region Pagination

  void SetPageCount(int pageCount)
  {
    this.pageCount = pageCount;

    // Destroy is deferred, so the loop visits every old indicator.
    for (int i = 0; i < pagesContainer.childCount; i++)
    {
      Destroy(pagesContainer.GetChild(i).gameObject);
    }

    for (int i = 0; i < pageCount; i++)
    {
      // Indicators are created in descending order, so three pages give children numbered 3, 2, 1.
      InstantiatePage(pageCount - i);
    }

    UpdateNavigationButtons();
  }
  
  void InstantiatePage(int pageNumber)
  {
    var obj = Instantiate(pagePrefab);
    obj.transform.MoveToParentAndReset(pagesContainer);

    var page = obj.GetComponent<SeasonRankPageIndicator>();
    page.page = pageNumber;
  }

  #endregion

  #region Ranking

  IEnumerator OnRequestRanking(Action<RankingData> success, Action<APIError> error)
  {
    // Returns the API coroutine for RankController to run. The success callback passes only
    // highScores on, then rebuilds the pages and fills the labels.
    return API.GetSeasonRanking(page - 1, seasonData =>
    {
      RankingData data = new RankingData();
      data.highScores = seasonData.season.seasonRankings;

      success(data);

      if (page == 1)
      {
        currentSeason = seasonData.season.number;
      }

      // Zero seasons still give one page.
      int pageCount = Mathf.Max(1, seasonData.seasonCount);
      SetPageCount(pageCount);
      UpdateInterface(seasonData);
    }, error);
  }

  void UpdateInterface(SeasonRankingData data)
  {
    // A null argument means no data yet: the dates show placeholders and the season label keeps
    // its current arguments.
    if (data == null)
    {
      seasonDurationLabel.arguments = new [] { "--/--", "--/--" };
    }
    else
    {
      seasonLabel.arguments = new [] { data.season.number.ToString() };
      seasonDurationLabel.arguments = new string[]
      {
        data.season.StartDate.ToDayMonthString(),
        data.season.EndDate.ToDayMonthString(),
      };
    }

    seasonLabel.UpdateText();
    seasonDurationLabel.UpdateText();
  }

  #endregion

  #region Action handlers

  public void ShowRewards()
  {
    AudioManager.Instance.PlayEffect(AudioManager.BUTTON_CLICK);
    SceneNavigation.Push("SeasonRewards");
  }

  #endregion

  void OnDestroy()
  {
    Instance = null;
  }
}
