using System;
using UnityEngine;

public class MainManager : MonoBehaviour
{
    public static MainManager Instance;

    const string difficultyKey = "difficulty";

    public Action onDifficultyChange;

    /// <summary>
    /// The kit the screens are showing (card selected, ranking).
    /// </summary>
    public Kit CurrentKit { get; set; }

    /// <summary>
    /// The kit the game scene plays.
    /// </summary>
    public Kit GameKit { get; set; }

    /// <summary>
    /// The difficulty the player chose, kept in the preferences.
    /// </summary>
    public GameDifficulty Difficulty
    {
        get { return (GameDifficulty)UserPreferences.GetInt(difficultyKey, (int)GameDifficulty.Undefined); }
        set
        {
            UserPreferences.SetInt(difficultyKey, (int)value);
            onDifficultyChange?.Invoke();
        }
    }

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
