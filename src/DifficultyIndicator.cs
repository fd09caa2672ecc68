/*
 * Shows the current MainManager difficulty as upper-case translated text. It refreshes at Start
 * and on every onDifficultyChange event until OnDestroy unsubscribes.
 */
using TMPro;
using UnityEngine;

public class DifficultyIndicator : MonoBehaviour
{
    public TextMeshProUGUI text;

    void Start()
    {
        MainManager.Instance.onDifficultyChange += UpdateContent;
        UpdateContent();
    }

    void UpdateContent() {
        string difficultyKey = null; 
        switch(MainManager.Instance.Difficulty) {
            case GameDifficulty.Easy:
                difficultyKey = "app_difficulty_easy";
            break;

            case GameDifficulty.Normal:
                difficultyKey = "app_difficulty_normal";
            break;

            case GameDifficulty.Hard:
                difficultyKey = "app_difficulty_hard";
            break;

            // Any other value falls back to the "app_difficulty_unknown" translation key.
            default:
                difficultyKey = "app_difficulty_unknown";
            break;
        }

        string difficulty = LanguageManager.GetTranslatedText(difficultyKey).ToUpper();
        text.text = difficulty;
    }

    void OnDestroy() {
        // The manager may already be gone when this object is destroyed, and then the unsubscribe
        // is skipped.
        if (MainManager.Instance != null) {
            MainManager.Instance.onDifficultyChange -= UpdateContent;
        }        
    }
}
