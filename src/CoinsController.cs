using UnityEngine;

/// <summary>
/// The player's coins, kept in the preferences.
/// </summary>
public class CoinsController : MonoBehaviour
{
    public static CoinsController Instance;

    const string coinsKey = "coins";

    public int coins
    {
        get { return UserPreferences.GetInt(coinsKey, 0); }
        private set { UserPreferences.SetInt(coinsKey, value); }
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

    /// <summary>
    /// Adds (or, when negative, takes) coins; save writes the preferences to disk right away.
    /// </summary>
    public void AddCoins(int amount, bool save)
    {
        coins += amount;

        if (save)
        {
            UserPreferences.Save();
        }
    }
}
