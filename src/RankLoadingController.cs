using UnityEngine;

/// <summary>
/// The loading indicator over the ranking rows.
/// </summary>
public class RankLoadingController : MonoBehaviour
{
  public static RankLoadingController Instance;

  public GameObject indicator;

  void Awake()
  {
    Instance = this;
  }

  public void Show()
  {
    indicator.SetActive(true);
  }

  public void Hide()
  {
    indicator.SetActive(false);
  }

  void OnDestroy()
  {
    if (Instance == this) Instance = null;
  }
}
