using Bingo.Talrorex;

/// <summary>
/// Saved state of a mission, a quest or a ship. For missions isFinished 1 means done; for quests 0
/// means done; for ships 0 means unlocked. progress is the mission progress, the quest's orb payout
/// or the ship's price.
/// </summary>
public class MissionData : BasicData
{
    public int isFinished;
    public int isCurrent;
    public float progress;
}
