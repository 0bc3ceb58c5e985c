/// <summary>
/// Scene singleton of the leaderboard. The leaderboard itself is run by BuddyHelper and
/// GlobalLeaderboardUIHelper.
/// </summary>
public class LeaderBoardManager : MonoSingleton<LeaderBoardManager>
{
}
