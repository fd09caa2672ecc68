/// <summary>
/// The difficulty the kits are played in; sent to the server as its int.
/// </summary>
public enum GameDifficulty
{
    Undefined,
    Easy,
    Normal,
    Hard
}
