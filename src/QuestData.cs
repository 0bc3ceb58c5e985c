/// <summary>
/// One quest of a path, read from Data/QuestData. data holds the saved state under "Quest" plus
/// the id: isFinished 1 until completed and 0 once completed, isCurrent 1 for the quest the path
/// is on, progress the orb payout still to be claimed.
/// </summary>
public class QuestData
{
    public int id;
    public QuestType type;
    public string title;
    public string description;
    // Name of the guide line that leads into this node from the previous one.
    public string direction;
    // Grid row and column of the node.
    public int position;
    public int index;
    public MissionData data;
}
