using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static GameRun;

// The main menu as a player meets it: each test starts the built game with a fresh PlayerPrefs file
// (written beforehand with the state a player would have) and reads the screen, the log and the saved file.
public class MenuTests
{
    /// <summary>The text of the one visible label whose path ends with tail.</summary>
    static string Text(string screen, string tail)
    {
        return Texts(screen, tail).Single();
    }

    [Fact]
    public void ProfileShowsTheSavedRecordsClassDayAndTheTimeToTheNextReward()
    {
        string prefs = Prefs(
            ("PlayerData", new { playerName = "Nova", orbCollected = 1234, highestScore = 750000, shipBestDistance = 4321.4, farthestSector = 3, maxMultiplier = 5, maxNearMiss = 12, shipDestroyed = 7, totalJumps = 9, totalTimePlayed = 4000, name = "PlayerData" }),
            ("DailyRewardStreak", 1),
            // Day 1 was claimed 21 hours ago: the next day is due in 3 hours.
            ("DailyRewardTimestamp", DateTime.Now.AddHours(-21).AddSeconds(30).ToString()));

        string screen = LastScreen(Start(prefs, "frames 2; screen"));

        Assert.Equal("NOVA", Text(screen, "Profile/TextPlayerName"));
        Assert.Equal("750,000", Text(screen, "Profile/TextHighScore"));
        Assert.Equal("4,321M", Text(screen, "Profile/TextBestDistance"));
        Assert.Equal("1,234", Text(screen, "Profile/TextOrbs"));
        Assert.Equal("D", Text(screen, "TextClass"));
        Assert.Equal("DAY " + (((int)DateTime.UtcNow.DayOfWeek + 6) % 7 + 1), Text(screen, "TextWorldIndicator"));
        Assert.Equal("3", Text(screen, "TextStatSector"));
        Assert.Equal("X5", Text(screen, "TextStatMultiplier"));
        Assert.Equal("12", Text(screen, "TextStatNearMiss"));
        Assert.Equal("7", Text(screen, "TextStatShipDestroyed"));
        Assert.Equal("9", Text(screen, "TextStatJumps"));
        Assert.Equal("1 h", Text(screen, "TextStatTimePlayed"));
        Assert.Contains(Text(screen, "TextTimer"), new[] { "3H 0MIN", "2H 59MIN" });

        // Under an hour to go: minutes and seconds.
        Put(prefs, "DailyRewardTimestamp", DateTime.Now.AddHours(-23).AddMinutes(-29).AddSeconds(-30).ToString());
        Assert.Matches("^(30|29)MIN [0-9]+SEC$", Text(LastScreen(Start(prefs, "frames 2; screen")), "TextTimer"));
    }

    [Fact]
    public void ShipShopBuysWhatTheOrbsPayForAndKeepsTheChoiceOverARestart()
    {
        string prefs = Prefs(("PlayerData", new { orbCollected = 2500, name = "PlayerData" }));

        string[] screens = Screens(Start(prefs,
            "frames 5; screen; click ButtonShipSelection; frames 2; click ButtonShip3; frames 60; screen; click ButtonAboard; frames 10; screen; " +
            "click ButtonShip1; frames 60; screen; click ButtonAboard; frames 10; screen"));

        // The shop is closed until its button opens it.
        Assert.Empty(Texts(screens[0], "TextShipName"));
        Assert.Equal("DARK FALCON - 08", Text(screens[1], "TextShipName"));
        Assert.Equal("PRICE : 15,000 ORBS", Text(screens[1], "TextShipPrice"));
        Assert.Equal("NOT ENOUGH ORBS", Text(screens[2], "TextShipPrice"));
        Assert.Equal("2,500", Text(screens[2], "Profile/TextOrbs"));
        Assert.Equal("ENDLESS - 73", Text(screens[3], "TextShipName"));
        Assert.Equal("PRICE : 2,000 ORBS", Text(screens[3], "TextShipPrice"));
        // Bought: the shop closes and the orbs go down by the price.
        Assert.Empty(Texts(screens[4], "TextShipName"));
        Assert.Equal("500", Text(screens[4], "Profile/TextOrbs"));
        Assert.Equal(1, (int)Saved(prefs, "ShipData3")["isFinished"]);

        // A run on the bought ship, then ship 0 is chosen and flown: each run steers with its own ship's handling.
        const string steer = "click ButtonPlay; frames 30; touch right 30; pose Ship; ";
        string output = Start(prefs, "frames 10; " + steer + "key Q; frames 400; click ButtonEndRun; frames 60; click ButtonMain; frames 120; "
            + "click ButtonShipSelection; frames 2; screen; click ButtonShip0; frames 60; screen; click ButtonAboard; frames 10; screen; " + steer);
        screens = Screens(output);
        double[] x = Regex.Matches(output, "/Ship pose \\(([-0-9.]+),").Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        Assert.True(x[1] < x[0] - 10);

        Assert.Equal("CURRENT", Text(screens[0], "TextShipPrice"));
        Assert.Equal("500", Text(screens[0], "TextTotalOrbs"));
        Assert.Equal("STEALTH - 02", Text(screens[1], "TextShipName"));
        Assert.Equal("SELECT", Text(screens[1], "TextShipPrice"));
        // Selected: the shop closes.
        Assert.Empty(Texts(screens[2], "TextShipName"));
        JsonNode player = Saved(prefs, "PlayerData");
        Assert.Equal(0, (int)player["shipIndex"]);
        Assert.Equal(500f, (float)player["orbCollected"]);
        Assert.Equal(0, (int)Saved(prefs, "ShipData1")["isFinished"]);
    }

    [Fact]
    public void QuestPathsAreDrawnAndTheRewardButtonPaysCompletedQuestsOnce()
    {
        // The first two quests of the mastery path are completed (isFinished 0) with their payouts unclaimed.
        string prefs = Prefs(
            ("Quest0", new { isFinished = 0, isCurrent = 0, progress = 100, name = "Quest0" }),
            ("Quest1", new { isFinished = 0, isCurrent = 0, progress = 200, name = "Quest1" }));

        string output = Start(prefs,
            "frames 5; screen; click ButtonSelectPower; frames 2; click ButtonRewardMastery; frames 2; click ButtonRewardMastery; frames 2; screen");
        string[] screens = Screens(output);

        Assert.Equal("PATH OF MASTERY", Text(screens[0], "QuestMastery/TextPath"));
        Assert.Equal("LONG HAUL", Text(screens[0], "QuestMastery/TextTitle"));
        Assert.Equal("FLY 1000 METERS IN ONE RUN", Text(screens[0], "QuestMastery/TextDescription"));
        Assert.Equal("2/7", Text(screens[0], "QuestMastery/TextQuestCount"));
        Assert.Equal("PATH OF POWER", Text(screens[0], "QuestPower/TextPath"));
        Assert.Equal("POWER SURGE", Text(screens[0], "QuestPower/TextTitle"));
        Assert.Equal("0/7", Text(screens[0], "QuestPower/TextQuestCount"));
        Assert.Single(Texts(screens[0], "ButtonRewardMastery/Text"));
        // The selected path is redrawn and its current quest is the one the next run plays for.
        Assert.Contains("Current Quest 2", output);
        Assert.Contains("Current Quest 7", output.Substring(output.IndexOf("clicked ButtonSelectPower")));
        Assert.Contains("no active button ButtonRewardMastery", output);

        Assert.Equal("+300 ORBS", Text(screens[1], "TextQuestReward"));
        Assert.Equal("300", Text(screens[1], "Profile/TextOrbs"));
        Assert.Equal(300f, (float)Saved(prefs, "PlayerData")["orbCollected"]);
        Assert.Equal(0f, (float)Saved(prefs, "Quest0")["progress"]);
        Assert.Equal(1, (int)Saved(prefs, "Quest2")["isCurrent"]);
    }

    [Fact]
    public void DailyMissionsStayForTheDayAndANewDayPicksANewSet()
    {
        // The game's data file: id, type, description, isFinished, progress, target.
        Dictionary<int, string[]> rows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "MissionData.csv"))
            .Skip(1).Select(l => l.Split(',')).ToDictionary(c => int.Parse(c[0]));
        Func<int, string> title = id => string.Format(rows[id][2], rows[id][5]);
        Func<int, float> target = id => float.Parse(rows[id][5]);
        string prefs = Prefs();
        Func<int[]> current = () => rows.Keys.Where(id => (int)Saved(prefs, "Mission" + id)["isCurrent"] == 1).ToArray();
        Func<string, string[]> shown = s => Enumerable.Range(0, 3).SelectMany(i => Texts(s, "Missions/Mission" + i + "/TextTitle")).OrderBy(t => t).ToArray();

        Start(prefs, "frames 5");
        int[] today = current();
        Assert.Equal(3, today.Length);

        // Half way through one of them, a later start the same day shows the same three.
        Put(prefs, "Mission" + today[0], new { isFinished = 0, isCurrent = 1, progress = target(today[0]) / 2, name = "Mission" + today[0] });
        string screen = LastScreen(Start(prefs, "frames 5; screen"));
        Assert.Equal(today, current());
        Assert.Equal(today.Select(title).OrderBy(t => t), shown(screen));
        int row = Enumerable.Range(0, 3).Single(i => Text(screen, "Missions/Mission" + i + "/TextTitle") == title(today[0]));
        Assert.Equal("50 %", Text(screen, "Missions/Mission" + row + "/TextPercentage"));

        // It is finished, and the next day begins: a new set of three takes the place of today's.
        Put(prefs, "Mission" + today[0], new { isFinished = 1, isCurrent = 1, progress = target(today[0]), name = "Mission" + today[0] });
        Put(prefs, "DailyRewardTimestamp", DateTime.Now.AddDays(-1).AddMinutes(-1).ToString());
        string[] screens = Screens(Start(prefs, "frames 5; click ButtonMissions; frames 2; screen; click ButtonCloseMissions; frames 2; screen"));
        screen = screens[0];
        int[] next = current();
        Assert.Equal(3, next.Length);
        Assert.DoesNotContain(today[0], next);
        Assert.Equal(next.Select(title).OrderBy(t => t), shown(screen));
        Assert.Equal(new[] { title(today[0]) }, Texts(screen, "ClaimedMissionList/MissionRow(Clone)/TextTitle"));
        Assert.Equal(new[] { "100 %" }, Texts(screen, "ClaimedMissionList/MissionRow(Clone)/TextPercentage"));
        Assert.Equal(rows.Keys.Except(next).Except(today.Take(1)).Select(title).OrderBy(t => t),
            Texts(screen, "PendingMissionList/MissionRow(Clone)/TextTitle").OrderBy(t => t));
        Assert.Empty(Texts(screens[1], "MissionRow(Clone)/TextTitle"));

        // Every distance mission is finished and the next day begins: no distance mission is left to give, so the
        // other two show; a second start the same day keeps the streak.
        foreach (int id in rows.Keys.Where(id => rows[id][1] == "Distance"))
        {
            Put(prefs, "Mission" + id, new { isFinished = 1, isCurrent = 0, progress = target(id), name = "Mission" + id });
        }
        Put(prefs, "DailyRewardTimestamp", DateTime.Now.AddDays(-1).AddMinutes(-1).ToString());
        string output = Start(prefs, "frames 5; screen");
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(2, current().Length);
        Assert.Equal(current().Select(title).OrderBy(t => t), shown(LastScreen(output)));
        Assert.Equal(3, (int)Stored(prefs)["DailyRewardStreak"]);
        string claimed = (string)Stored(prefs)["DailyRewardTimestamp"];
        Assert.DoesNotContain("Exception", Start(prefs, "frames 5"));
        Assert.Equal(3, (int)Stored(prefs)["DailyRewardStreak"]);
        Assert.Equal(claimed, (string)Stored(prefs)["DailyRewardTimestamp"]);
    }

    [Fact]
    public void DayOneRewardIsDueAtOnceAndPaysOnceAndPowerUpDaysPayNoOrbs()
    {
        string prefs = Prefs();

        string[] screens = Screens(Start(prefs, "frames 5; screen; click Day1; frames 2; click Day1; click Day2; frames 2; screen"));

        Assert.Equal("50 ORBS", Text(screens[0], "Day1/TextReward"));
        Assert.Equal("23H 59MIN", Text(screens[0], "TextTimer"));
        Assert.Equal("CLAIMED", Text(screens[1], "Day1/TextReward"));
        Assert.Equal("250 ORBS", Text(screens[1], "Day2/TextReward"));
        Assert.Equal("DAY 1 REWARD CLAIMED", Text(screens[1], "TextDailyRewardClaimed"));
        Assert.Equal("50", Text(screens[1], "Profile/TextOrbs"));
        Assert.Equal(1, (int)Stored(prefs)["DailyRewardStreak"]);
        Assert.Equal(50f, (float)Saved(prefs, "PlayerData")["orbCollected"]);
        Assert.Equal(1, (int)Saved(prefs, "DailyReward0")["isClaimed"]);
        Assert.Equal(0, (int)Saved(prefs, "DailyReward1")["isClaimed"]);

        // Day 5 is due: its reward is the magnet bonus, not orbs.
        Put(prefs, "DailyRewardStreak", 4);
        Put(prefs, "DailyRewardTimestamp", DateTime.Now.AddDays(-1).AddMinutes(-1).ToString());
        string screen = LastScreen(Start(prefs, "frames 5; click Day5; frames 2; screen"));
        Assert.Equal("DAY 5 REWARD CLAIMED", Text(screen, "TextDailyRewardClaimed"));
        Assert.Equal("50", Text(screen, "Profile/TextOrbs"));
        Assert.Equal(1, (int)Saved(prefs, "DailyReward4")["isClaimed"]);
    }
}
