/*
 * Maps URLs to downloaded textures in an object made on first use that survives scene loads; an
 * unknown URL gives null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the pictures downloaded from the web, by URL, while the app runs.
/// </summary>
public class WebImageCache : MonoBehaviour
{
  static WebImageCache _instance;
  public static WebImageCache Instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = new GameObject("Web Image Cache").AddComponent<WebImageCache>();
      }
      return _instance;
    }
  }

  readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

  void Awake()
  {
    DontDestroyOnLoad(gameObject);
  }

  public Texture2D GetCachedTexture(string url)
  {
    Texture2D texture;
    // A null URL throws ArgumentNullException from the dictionary.
    return textures.TryGetValue(url, out texture) ? texture : null;
  }

  public void CacheTexture(Texture2D texture, string url)
  {
    // A second texture for the same URL replaces the first.
    textures[url] = texture;
  }
}
