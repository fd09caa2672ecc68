/*
 * RankRowItem flattens a RankItemData into display values with a 1-based position. Assigning
 * RankRow.data renders it at once: positions within topColors' length get topFont and their own
 * colour, others positionFont and positionColor. The avatar then loads from WebImageCache or is
 * downloaded and stored there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class RankRowItem
{
  public string userId;
  public string name;
  public string imageUrl;
  public int score;
  public int position;
  public bool highlighted;

  public RankRowItem(RankItemData data, int index)
  {
    userId = data.user.id;
    name = data.user.name;
    imageUrl = data.user.imageUrl;
    score = data.score;
    // The index is 0-based, so index 0 shows as position 1.
    position = index + 1;
  }
}

public class RankRow : MonoBehaviour
{
  public Text nameLabel;
  public Text positionLabel;
  public Text scoreLabel;
  public Image userImage;
  public GameObject highlight;
  public StepperProgress stars;

  public Font topFont;
  public Color[] topColors;
  public Font positionFont;
  public Color positionColor = Color.black;

  RankRowItem _data;

  public RankRowItem data
  {
    set
    {
      _data = value;
      UpdateUI();
    }
    get { return _data; }
  }

  public Color ColorForPosition(int position)
  {
    // Position 1 maps to topColors[0]; positions beyond the array fall back to positionColor.
    int index = position - 1;
    if (index < topColors.Length)
    {
      return topColors[index];
    }

    return positionColor;
  }

  void UpdateUI()
  {
    if (_data == null)
    {
      return;
    }

    // With three top colours, positions 1 to 3 use the top style.
    bool isTop = _data.position <= topColors.Length;

    if (isTop)
    {
      positionLabel.font = topFont;
      positionLabel.color = topColors[_data.position - 1];
    }
    else
    {
      positionLabel.font = positionFont;
      positionLabel.color = positionColor;
    }

    highlight.SetActive(_data.highlighted);

    positionLabel.text = _data.position.ToString() + "º";
    nameLabel.text = _data.name;
    scoreLabel.text = _data.score.ToString();

    // Each data assignment starts its own download coroutine.
    StartCoroutine(UpdatePicture());
  }

  IEnumerator UpdatePicture()
  {
    // The URL is captured before waiting; the check after the download drops the image if the
    // row's data changed in the meantime.
    string url = data.imageUrl;
    if (string.IsNullOrEmpty(data.imageUrl))
    {
      yield break;
    }

    Texture2D texture = WebImageCache.Instance.GetCachedTexture(data.imageUrl);

    if (texture == null)
    {
      using UnityWebRequest request = UnityWebRequestTexture.GetTexture(data.imageUrl);
      yield return request.SendWebRequest();
      texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
    }
    
    if (texture != null && url == data.imageUrl)
    {
      Rect rect = new Rect(0, 0, texture.width, texture.height);
      Sprite sprite = Sprite.Create(texture, rect, Vector2.one * 0.5f);
      userImage.sprite = sprite;

      // The texture is stored under the captured URL, whether it came from the cache or the
      // network.
      WebImageCache.Instance.CacheTexture(texture, url);
    }
  }
}
