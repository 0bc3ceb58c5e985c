/// <summary>
/// Statistics of the current run, read by missions, quests and the game-over screen. Reset clears
/// them when a run starts.
/// </summary>
public static class GameManager
{
    public static float distance;
    public static int sector;
    public static int orbs;
    public static float mulitplier;
    public static float jumpCount;
    public static float nearMiss;

    public static int shots;
    public static int hits;
    public static int kills;
    public static int enemyCount;
    public static bool isKilled;

    public static int boosterCount;
    public static bool hasBoosted;
    public static float invincibilityTime;
    public static int invincibilityCount;
    public static int magnetCount;
    public static bool isUsingMagnet;
    public static float jumpHeight;
    public static int jumpPowerUpCount;
    public static int orbsWithRestriction;

    public static bool hasCompletedQuest;
    // Set once the run's quest has been checked, so a run completes at most one quest.
    public static bool isQuestStopped;

    public static void Reset()
    {
        distance = 0f;
        sector = 0;
        orbs = 0;
        mulitplier = 0f;
        jumpCount = 0f;
        nearMiss = 0f;

        shots = 0;
        hits = 0;
        kills = 0;
        enemyCount = 0;
        isKilled = false;

        boosterCount = 0;
        hasBoosted = false;
        invincibilityTime = 0f;
        invincibilityCount = 0;
        magnetCount = 0;
        isUsingMagnet = false;
        jumpHeight = 0f;
        jumpPowerUpCount = 0;
        orbsWithRestriction = 0;
        isQuestStopped = false;

        // Quest 0 asks for a run without steering: it starts completed and ShipView.Turn clears it
        // on the first steer. Every other quest starts open.
        hasCompletedQuest = MonoSingleton<QuestManager>.Instance.questID == 0;
    }
}
