using System.Collections.Generic;

/// <summary>
/// The app's settings: ads and rewards.
/// </summary>
public static class GameConfiguration
{
    public static readonly bool BannerInGame = false;
    public static readonly bool BannerInMenu = true;
    public static readonly bool EnableAds = true;
    public static readonly int MultiplyCoins = 2;

    // How many times an AdsTrigger id is reached before its interstitial is shown (0 or absent: never).
    static readonly Dictionary<string, int> intConfigs = new Dictionary<string, int>
    {
        { "interstitial_game_end", 2 },
    };

    public static int GetIntConfig(string id)
    {
        int value;
        return intConfigs.TryGetValue(id, out value) ? value : 0;
    }
}
