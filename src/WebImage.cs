/*
 * Setting Url starts a coroutine that takes the texture from WebImageCache or downloads it, then
 * makes a centre-pivot sprite from it for the sibling Image and stores it in the cache.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// An Image whose picture is loaded from a URL (kept in WebImageCache).
/// </summary>
[RequireComponent(typeof(Image))]
public class WebImage : MonoBehaviour
{
  string _url;

  public string Url
  {
    get { return _url; }
    set
    {
      _url = value;
      StartCoroutine(UpdatePicture());
    }
  }

  IEnumerator UpdatePicture()
  {
    if (string.IsNullOrEmpty(_url))
    {
      yield break;
    }

    string url = _url;
    Texture2D texture = WebImageCache.Instance.GetCachedTexture(url);

    if (texture == null)
    {
      using UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
      yield return request.SendWebRequest();
      texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
    }

    // If Url was replaced while this coroutine waited, it shows and caches nothing, so only the
    // latest Url's picture appears.
    if (texture != null && url == _url)
    {
      Rect rect = new Rect(0, 0, texture.width, texture.height);
      GetComponent<Image>().sprite = Sprite.Create(texture, rect, Vector2.one * 0.5f);

      WebImageCache.Instance.CacheTexture(texture, url);
    }
  }
}
