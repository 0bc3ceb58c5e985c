using Bingo.Talrorex;

/// <summary>
/// Record of the last run: orbs picked up, distance and multiplier shown at its end.
/// </summary>
public class LevelData : BasicData
{
    public float orb;
    public float distance;
    public float multiplier;
}
