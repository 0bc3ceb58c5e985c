using Bingo.Talrorex;

/// <summary>
/// Saved claim state of one day of the daily reward streak.
/// </summary>
public class DailyRewardData : BasicData
{
    public int id;
    public int isClaimed;
}
