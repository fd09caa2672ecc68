using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Gives the texts of the interface from the strings file in StreamingAssets (English).
/// </summary>
public static class LanguageManager
{
    const string stringsFile = "Strings/en.json";

    [Serializable]
    class TranslatedText
    {
        public string key;
        public string value;
    }

    [Serializable]
    class StringsData
    {
        public List<TranslatedText> texts = new List<TranslatedText>();
    }

    static Dictionary<string, string> texts;

    /// <summary>
    /// Returns the text for the key, formatted with the arguments when there are some.
    /// An unknown key gives the key itself.
    /// </summary>
    public static string GetTranslatedText(string key, string[] arguments = null)
    {
        if (texts == null)
        {
            LoadTexts();
        }

        string text;
        if (key == null || !texts.TryGetValue(key, out text))
        {
            text = key;
        }

        return arguments != null && arguments.Length > 0 ? string.Format(text, arguments) : text;
    }

    static void LoadTexts()
    {
        string path = Path.Combine(Application.streamingAssetsPath, stringsFile);
        StringsData data = JsonUtility.FromJson<StringsData>(File.ReadAllText(path));

        texts = new Dictionary<string, string>();
        foreach (TranslatedText item in data.texts)
        {
            texts[item.key] = item.value;
        }
    }
}
