using Bingo.Talrorex;

/// <summary>
/// The player's profile: chosen ship, orb balance, records and power-up durations, saved under
/// "PlayerData".
/// </summary>
public class PlayerData : BasicData
{
    public string playerName = "PILOT";
    public int shipIndex = 0;
    public float orbCollected;

    public float highestScore;
    public float lastRunScore;
    public float shipBestDistance;
    public float shipLastPosition;
    public float farthestSector;
    public float maxMultiplier;
    public float maxNearMiss;
    public float shipDestroyed;
    public float totalJumps;
    public float totalTimePlayed;

    // Seconds added to the ship's power for each power-up.
    public float magnetDuration = 5f;
    public float invincibleDuration = 5f;
}
