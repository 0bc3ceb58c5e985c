using Bingo.Talrorex;

/// <summary>
/// Keeps the player's best score in step with the global leaderboard.
/// </summary>
public static class GameStateManager
{
    /// <summary>
    /// The best score the leaderboard should show for the player (a long, like the board's
    /// scores).
    /// </summary>
    public static long HighScore
    {
        get { return (long)MonoSingleton<DataController>.Instance.playerData.highestScore; }
    }

    /// <summary>
    /// Called with the player's own score as the leaderboard has it. A higher board score (another
    /// device, a reinstall) becomes the saved best.
    /// </summary>
    public static void ResolveScoresGlobal(int ownScore)
    {
        PlayerData playerData = MonoSingleton<DataController>.Instance.playerData;
        if (ownScore > playerData.highestScore)
        {
            playerData.highestScore = ownScore;
            DataHandler.Save(playerData);
        }
    }
}
