using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes the translated text of its key, formatted with its arguments, into the label beside it.
/// </summary>
public class TranslateText : MonoBehaviour
{
  public string key;
  public string[] arguments;

  void Start()
  {
    UpdateText();
  }

  public void UpdateText()
  {
    string text = LanguageManager.GetTranslatedText(key, arguments);

    Text label = GetComponent<Text>();
    if (label != null)
    {
      label.text = text;
    }

    TextMeshProUGUI textMesh = GetComponent<TextMeshProUGUI>();
    if (textMesh != null)
    {
      textMesh.text = text;
    }
  }
}
