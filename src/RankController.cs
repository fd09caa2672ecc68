/*
 * Drives a leaderboard screen. The player picks a World or Friends source and a difficulty with
 * toggles, and the screen shows either a connect prompt or a fetched ranking built as RankRow
 * children, then scrolls to the player's row. RefreshRows locks the toggles and shows the loading
 * indicator. After a short delay the RequestRanking coroutine asks the injected onRequestRanking
 * delegate, or the API, for scores. Success and failure both pass through OnGetScoresFinished,
 * which clears the old rows, hides loading and unlocks the toggles. Success also raises the kit's
 * local bests and sets or removes its king.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RankController : MonoBehaviour
{
  public enum Source
  {
    World,
    Friends
  }

  /// <summary>
  /// Set in Awake; OnDestroy clears it only while it still points to this instance.
  /// </summary>
  public static RankController Instance;

  Source source;

  public Toggle globalToggle;
  public Toggle friendsToggle;
  public Toggle easyToggle;
  public Toggle normalToggle;
  public Toggle hardToggle;

  public GameObject rowPrefab;
  public GameObject userSeparatorPrefab;
  public GameObject userCountPrefab;
  public Transform rowsParent;

  public GameObject connectEmail;
  public GameObject connectFacebook;
  public GameObject connectGeneric;

  public GameObject globalRankEmpty;
  public GameObject friendsRankEmpty;
  public GameObject errorContainer;

  public Text highestScoreText;
  public Text rankingDateText;

  public GameObject myScoreContainer;

  public ScrollRect rankScroll;

  public LoginManager.State LoginState
  {
    get { return LoginManager.Instance.LoginState; }
  }

  /// <summary>
  /// Lets another component supply the ranking; it receives this controller's success and failure
  /// handlers.
  /// </summary>
  public delegate IEnumerator RequestRankingDelegate(Action<RankingData> success, Action<APIError> error);

  /// <summary>
  /// When set, it replaces the global and friends API calls, and OnGetScoresSuccess leaves the
  /// kit's king untouched.
  /// </summary>
  public RequestRankingDelegate onRequestRanking;

  public bool wantsLocalScore = true;
  public bool wantsUserCount = true;

  /// <summary>
  /// True when arriving from the "game" scene; the scroll then waits for OnFinishedLoading and
  /// animates, otherwise OnGetScoresSuccess jumps there at once.
  /// </summary>
  public bool WantsScrollAnimation
  {
    get { return SceneNavigation.LastScene == "game"; }
  }

  GameDifficulty difficulty;

  void Awake()
  {
    Instance = this;
    // Copied once; later difficulty toggle changes update only this field, not MainManager.
    difficulty = MainManager.Instance.Difficulty;
  }

  void Start()
  {
    LoginManager.Instance.onStateChange += OnLoginStateChange;

    // The initial states are set before the listeners are attached below, so these assignments
    // never reach SetSource or start a request.
    globalToggle.isOn = false;
    friendsToggle.isOn = false;

    if (!LoginManager.Instance.IsLoggedIn)
    {
      friendsToggle.isOn = true;
      source = Source.Friends;
    }
    else
    {
      globalToggle.isOn = true;
      source = Source.World;
    }

    globalToggle.onValueChanged.AddListener(ToggleDidUpdate);
    friendsToggle.onValueChanged.AddListener(ToggleDidUpdate);

    // Like the source toggles, this sets the states first and attaches listeners afterwards; a
    // difficulty outside the three cases leaves the toggles as they are.
    SetupToggleDifficult();

    // Both UpdateContent and OnLoginStateChange call UpdateContent first, which may start a
    // request.
    UpdateContent();
    UpdateTabs();
  }

  void SetupToggleDifficult()
  {
    switch (difficulty)
    {
      case GameDifficulty.Easy:
        easyToggle.isOn = true;
        normalToggle.isOn = false;
        hardToggle.isOn = false;
        break;
      case GameDifficulty.Normal:
        easyToggle.isOn = false;
        normalToggle.isOn = true;
        hardToggle.isOn = false;
        break;
      case GameDifficulty.Hard:
        easyToggle.isOn = false;
        normalToggle.isOn = false;
        hardToggle.isOn = true;
        break;
    }

    easyToggle.onValueChanged.AddListener(ToggleDifficultdDidUpdate);
    normalToggle.onValueChanged.AddListener(ToggleDifficultdDidUpdate);
    hardToggle.onValueChanged.AddListener(ToggleDifficultdDidUpdate);
  }

  void UpdateTabs()
  {
  }

  public void LoginWithFacebook()
  {
    // A logged-out player goes straight to Facebook login; any other login state sees a
    // confirmation alert whose confirm button makes the same request.
    if (LoginState == LoginManager.State.LoggedOut)
    {
      LoginManager.Instance.RequestFacebookLogin();
    }
    else
    {
      AlertManager.Instance.SetTitle(LanguageManager.GetTranslatedText("app_kits_confirm_fb_login"))
        .SetMessage(LanguageManager.GetTranslatedText("app_kits_confirm_fb_login_message"))
        .SetButtonFalse(LanguageManager.GetTranslatedText("app_generic_cancel"))
        .SetButtonTrue(LanguageManager.GetTranslatedText("app_kits_confirm_fb_login_btn"), () =>
        {
          LoginManager.Instance.RequestFacebookLogin();
        })
        .Show();
    }
  }

  void UpdateRankingDateText(long dateMiliSec)
  {
    rankingDateText.text = dateMiliSec.GetFormattedRankingDuration();
  }

  public void ShowLoginModal()
  {
    SceneNavigation.Push("Login");
  }

  public void ShowRegisterModal()
  {
    SceneNavigation.Push("Register");
  }

  /// <summary>
  /// Any login change re-evaluates which prompt to show or refetches the rows.
  /// </summary>
  void OnLoginStateChange(LoginManager.State state)
  {
    UpdateTabs();
    UpdateContent();
  }

  void ClearRows()
  {
    // Destroy takes effect at the end of the frame, so childCount stays the same during the loop
    // and every child is visited.
    for (int i = 0; i < rowsParent.childCount; i++)
    {
      Destroy(rowsParent.GetChild(i).gameObject);
    }
    // Only RankRow components are tracked; separator and count objects are removed by the loop
    // above.
    _rows.Clear();
  }

  /// <summary>
  /// Holds ranked rows in display order; its Count is used as the 0-based index of the next row.
  /// </summary>
  readonly System.Collections.Generic.List<RankRow> _rows = new System.Collections.Generic.List<RankRow>();

  public void OnFinishedLoading()
  {
    ScrollToPlayerPosition(WantsScrollAnimation);
  }

  void InstantiateUserSeparator()
  {
    GameObject obj = Instantiate(userSeparatorPrefab);
    obj.transform.SetParent(rowsParent);
    obj.transform.localScale = Vector3.one;
  }

  void InstantiateUserCount(int count)
  {
    GameObject obj = Instantiate(userCountPrefab);
    obj.transform.SetParent(rowsParent);
    obj.transform.localScale = Vector3.one;

    TranslateText trans = obj.GetComponentInChildren<TranslateText>();
    // The user count is the single format argument of the translated text.
    trans.arguments = new [] { count.ToString() };
    trans.UpdateText();
  }

  void InstantiateRow(RankItemData data, int position, bool highlighted)
  {
    GameObject obj = Instantiate(rowPrefab);
    obj.transform.SetParent(rowsParent);
    obj.transform.localScale = Vector3.one;

    RankRow row = obj.GetComponent<RankRow>();
    // The 0-based position becomes 1-based inside RankRowItem.
    row.data = new RankRowItem(data, position) { highlighted = highlighted };

    _rows.Add(row);
  }

  /// <summary>
  /// Runs while a request is pending, so the user cannot change source or difficulty until
  /// OnGetScoresFinished unlocks the toggles.
  /// </summary>
  void SetTogglesLocked(bool locked)
  {
    globalToggle.interactable = !locked;
    friendsToggle.interactable = !locked;
    easyToggle.interactable = !locked;
    normalToggle.interactable = !locked;
    hardToggle.interactable = !locked;
  }

  public void ToggleDidUpdate(bool value)
  {
    // The source follows globalToggle's current state rather than the value argument; anything but
    // global on means Friends. SetSource ignores an unchanged source.
    SetSource(globalToggle.isOn ? Source.World : Source.Friends);
  }

  public void ToggleDifficultdDidUpdate(bool value)
  {
    // The first toggle that is on wins, and none on means Hard; every difficulty toggle callback
    // refetches, even when the difficulty is unchanged.
    if (easyToggle.isOn)
    {
      difficulty = GameDifficulty.Easy;
    }
    else if (normalToggle.isOn)
    {
      difficulty = GameDifficulty.Normal;
    }
    else
    {
      difficulty = GameDifficulty.Hard;
    }

    RefreshRows();
  }

  public void UpdateContent()
  {
    // The local highest score box is shown only to logged-out players.
    if (wantsLocalScore)
    {
      highestScoreText.text = MainManager.Instance.CurrentKit.HighestScore.ToString();
      myScoreContainer.SetActive(LoginState == LoginManager.State.LoggedOut);
    }
    else
    {
      myScoreContainer.SetActive(false);
    }

    // When connectGeneric exists, a simpler rule applies: a logged-out player sees the generic
    // prompt, anyone else gets a fetch whatever the source.
    if (connectGeneric != null)
    {
      ResetContainers();

      if (LoginState == LoginManager.State.LoggedOut)
      {
        connectGeneric.SetActive(true);
      }
      else
      {
        RefreshRows();
      }
      
      return;
    }

    // Friends needs a Facebook connection: a Friends source with any other login state shows
    // connectFacebook, while a logged-out World source shows connectEmail.
    if (source == Source.Friends && LoginState != LoginManager.State.ConnectedWithFacebook)
    {
      ResetContainers();
      connectFacebook.SetActive(true);
    }
    else if (LoginState == LoginManager.State.LoggedOut)
    {
      ResetContainers();
      connectEmail.SetActive(source == Source.World);
      connectFacebook.SetActive(source == Source.Friends);
    }
    else
    {
      RefreshRows();
    }
  }

  void SetSource(Source source)
  {
    if (source == this.source)
    {
      return;
    }

    this.source = source;
    UpdateContent();
  }

  public void RefreshRows()
  {
    // Logged-out players get no request, no loading indicator and no toggle lock.
    if (!LoginManager.Instance.IsLoggedIn)
    {
      return;
    }

    SetTogglesLocked(true);
    // The coroutine waits 0.25 s before requesting, so Show runs before any success or failure
    // callback can hide it.
    StartCoroutine(RequestRanking(0.25f));
    RankLoadingController.Instance.Show();
  }

  IEnumerator RequestRanking(float delay)
  {
    yield return new WaitForSeconds(delay);

    // The kit is read after the delay, so the request uses the kit that is current when it is
    // sent.
    Kit kit = MainManager.Instance.CurrentKit;

    if (onRequestRanking != null)
    {
      // Yielding the nested IEnumerator runs the whole request inside this coroutine.
      yield return onRequestRanking(OnGetScoresSuccess, OnGetScoresFailed);
    }
    else if (source == Source.World)
    {
      yield return API.GetGlobalRanking(kit.Id, (int)difficulty, OnGetScoresSuccess, OnGetScoresFailed);
    }
    else 
    {
      yield return API.GetFriendsRanking(kit.Id, (int)difficulty, OnGetScoresSuccess, OnGetScoresFailed);
    }
  }

  /// <summary>
  /// Hides every rows and state container; callers then turn on the one they need.
  /// </summary>
  void ResetContainers()
  {
    ClearRows();
    friendsRankEmpty.SetActive(false);
    connectFacebook.SetActive(false);
    globalRankEmpty.SetActive(false);
    connectEmail.SetActive(false);

    if (connectGeneric != null)
    {
      connectGeneric.SetActive(false);
    }

    errorContainer.SetActive(false);
  }

  void OnGetScoresSuccess(RankingData data)
  {
    // The reset runs first, so the rows and containers below are all built fresh.
    OnGetScoresFinished();

    UpdateRankingDateText(data.seasonEndsAt);

    bool empty = data.highScores.Length == 0;
    friendsRankEmpty.SetActive(source == Source.Friends && empty);
    globalRankEmpty.SetActive(source == Source.World && empty);
    errorContainer.SetActive(false);
    
    string userId = LoginManager.Instance.UserId;
    bool playerHighlighted = false;

    foreach (RankItemData score in data.highScores)
    {
      // Rows are matched to the logged-in player by user id; playerHighlighted records whether the
      // player appears in the list.
      bool highlighted = userId == score.user.id;
      playerHighlighted |= highlighted;
      InstantiateRow(score, _rows.Count, highlighted);
    }

    // Outlisted means the response carries a user score with a non-empty id.
    bool playerOutlisted = data != null && data.userScore != null && data.userScore.score != null && !string.IsNullOrEmpty(data.userScore.score.id);
    // A player with a score who is not in the list is appended after a separator (only if rows
    // exist above). The row index is ranking - 1, so ranking 57 gives index 56 and the label
    // "57º".
    if (playerOutlisted && !playerHighlighted)
    {
      if (data.highScores.Length >= 1)
      {
        InstantiateUserSeparator();
      }

      InstantiateRow(data.userScore.score, data.userScore.ranking - 1, true);
    }
        
    // The user count footer appears only for the World source with at least one row.
    if (wantsUserCount && source == Source.World && data.highScores.Length >= 1)
    {
      InstantiateUserCount(data.countScores);
    }

    if (playerOutlisted)
    {
      Kit kit = MainManager.Instance.CurrentKit;
      // Local bests are only raised to the server values, never lowered; hits is stored as
      // BestPerfectRatio.
      kit.HighestScore = Mathf.Max(kit.HighestScore, data.userScore.score.score);
      kit.BestPerfectRatio = Mathf.Max(kit.BestPerfectRatio, data.userScore.score.hits);
    }

    // The king is kept only for the built-in World ranking: an empty list removes it, otherwise
    // the first entry becomes king.
    if (onRequestRanking == null && source == Source.World)
    {
      Kit kit = MainManager.Instance.CurrentKit;
      if (empty)
        kit.RemoveKing();
      else
        kit.SetKing(data.highScores[0].user.name, data.highScores[0].user.imageUrl, data.highScores[0].score);
    }

    // With animation, scrolling waits for OnFinishedLoading.
    if (!WantsScrollAnimation)
    {
      ScrollToPlayerPosition(false);
    }
  }

  void OnGetScoresFailed(APIError error)
  {
    OnGetScoresFinished();
    // Set after the reset, because ResetContainers hides the error container.
    errorContainer.SetActive(true);
  }

  void OnGetScoresFinished()
  {
    ResetContainers();
    RankLoadingController.Instance.Hide();
    SetTogglesLocked(false);
  }

  void ScrollToPlayerPosition(bool animated = true)
  {
    // The layout is rebuilt first so the row positions read below match the newly added rows.
    LayoutRebuilder.ForceRebuildLayoutImmediate(rankScroll.content);

    string userId = LoginManager.Instance.UserId;
    // Without a row for the player there is nothing to scroll to.
    RankRow playerRow = _rows.FirstOrDefault(x => x.data.userId == userId);
    if (playerRow == null)
    {
      return;
    }

    float viewportHeight = (rankScroll.transform as RectTransform).rect.height;
    RectTransform rect = playerRow.transform as RectTransform;
    // This centres the row. For a viewport of 800, content of 3000 and a row at y -1400: y = 1000,
    // maxScroll = 2200, v = 1 - 0.4545 ≈ 0.545 (1 is the top).
    float y = -rect.anchoredPosition.y - viewportHeight * 0.5f;
    float maxScroll = rankScroll.content.rect.height - viewportHeight;
    float v = 1f - Mathf.Clamp01(y / maxScroll);

    if (!animated)
    {
      rankScroll.verticalNormalizedPosition = v;
      return;
    }

    // Scrolls for 0.5 s if needed, then pulses the row to 1.04 and elastically back to 1.
    Sequence sequence = DOTween.Sequence();

    // If content is scrollable
    if (!Mathf.Approximately(v, rankScroll.verticalNormalizedPosition))
    {
      sequence.Append(rankScroll.DOVerticalNormalizedPos(v, 0.5f).SetEase(Ease.InOutCubic));
    }
    
    sequence.Append(playerRow.transform.DOScale(1.04f, 0.3f).SetEase(Ease.InOutCubic));
    sequence.Append(playerRow.transform.DOScale(1f, 0.6f).SetEase(Ease.OutElastic));
    sequence.Play();
  }

  void OnDestroy()
  {
    // LoginManager may already be destroyed during teardown, so the unsubscribe is guarded.
    if (LoginManager.Instance != null)
    {
      LoginManager.Instance.onStateChange -= OnLoginStateChange;
    }

    if (Instance == this) Instance = null;
  }
}
