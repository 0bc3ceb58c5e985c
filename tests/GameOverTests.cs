/*
 * Plays whole game runs through GameRun scripts of frame waits, clicks, key presses, touches and
 * screen dumps, then checks the dumped UI texts, the log output and the saved preferences. Screens
 * returns one dump for each "screen" command, in script order. Numbers read out of texts with
 * Number are mostly compared between dumps rather than against exact values. Where two Start calls
 * share one prefs handle, the second start is expected to see what the first run saved.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Xunit;
using static GameRun;

// The end of a run, driven through the built start: crash, continue, end run, restart, main menu,
// quests and replay ghosts.
public class GameOverTests
{
    const string Play = "frames 30; click ButtonPlay; frames 300; ";
    /// <summary>
    /// Presses Q, then waits 400 frames. The first test expects no countdown 60 frames after the
    /// key but one by frame 400, so every continue or end-run click comes after this.
    /// </summary>
    const string Crash = "key Q; frames 400; ";

    static int Number(string text)
    {
        // Drops every non-digit and parses what is left. "SECTOR 12" gives 12 and "1x" gives 1,
        // but "2/7" gives 27, "-5" gives 5, and a text with no digit throws FormatException.
        return int.Parse(Regex.Replace(text, "[^0-9]", ""));
    }

    [Fact]
    public void CrashShowsTheContinuePanelAfterTheCrashSequenceAndSavesTheRun()
    {
        string prefs = NewPrefs();
        // Dumps: [0] is mid-run just before Q, [1] is 60 frames after Q, [2] is 400 frames after
        // Q, and [3] is 60 frames after the ButtonOrbs click.
        string output = Start(prefs, Play + "screen; key Q; frames 60; screen; frames 340; screen; click ButtonOrbs; frames 60; screen; click ButtonEndRun; frames 60; quit");
        string[] screens = Screens(output);
        int distance = Number(Text(screens[0], "TextDistance"));
        int sector = Number(Text(screens[0], "TextSector"));

        Assert.Null(Text(screens[1], "TextContinueTimer"));
        Assert.Equal("CONTINUE?", Text(screens[2], "TextContinue"));
        Assert.InRange(Number(Text(screens[2], "TextContinueTimer")), 1, 5);
        // Without 500 orbs the orbs continue does nothing: the countdown goes on.
        Assert.Contains("Button Clicked: ButtonOrbs", output);
        Assert.Equal("CONTINUE?", Text(screens[3], "TextContinue"));
        Assert.True(Number(Text(screens[3], "TextContinueTimer")) < Number(Text(screens[2], "TextContinueTimer")));

        string menu = LastScreen(Start(prefs, "frames 30; screen; quit"));
        Assert.InRange(Number(Text(menu, "TextBestDistance")), distance, distance + 50);
        Assert.True(Number(Text(menu, "TextHighScore")) >= distance);
        Assert.Equal(sector, Number(Text(menu, "TextStatSector")));
        Assert.Equal("1", Text(menu, "TextStatShipDestroyed"));
        Assert.Contains("TextPercentage: 100 %", menu);
        Assert.InRange((float)Saved(prefs, "PlayerData")["lastRunScore"], distance, distance + 50);
        Assert.Equal(0f, (float)Saved(prefs, "PlayerData")["orbCollected"]);
    }

    [Fact]
    public void EachContinueButtonWorksOnceAndTheAdContinuesTheRun()
    {
        // Starts with 600 orbs, so the 500-orb rule allows one orbs continue, and 600 - 500 leaves
        // the 100 checked below.
        string prefs = Prefs(("PlayerData", new { orbCollected = 600, name = "PlayerData" }));
        // Dumps: [0] is on the first crash's panel, [1] and [2] are 80 and then 180 frames after
        // ButtonFree, [3] is 120 frames after the orbs continue, and [4] and [5] are 200 and 260
        // frames after ButtonAds.
        string output = Start(prefs, Play + Crash + "screen; click ButtonFree; frames 80; screen; frames 100; screen; "
            + Crash + "click ButtonFree; click ButtonOrbs; frames 120; screen; "
            + Crash + "click ButtonOrbs; click ButtonAds; frames 200; screen; frames 60; screen; quit");
        string[] screens = Screens(output);

        Assert.NotNull(Text(screens[0], "ButtonFree/Text"));
        Assert.Equal("INVINCIBLE!", Text(screens[1], "TextStatus"));
        Assert.True(Number(Text(screens[2], "TextDistance")) > Number(Text(screens[1], "TextDistance")));
        Assert.Null(Text(screens[2], "TextContinueTimer"));
        // Each button is clicked twice but must log only once, so a second click on a used
        // continue is expected to do nothing.
        Assert.Single(Regex.Matches(output, "Button Clicked: ButtonFree"));
        Assert.Single(Regex.Matches(output, "Button Clicked: ButtonOrbs"));
        Assert.Null(Text(screens[3], "TextContinue"));
        Assert.Equal(100f, (float)Saved(prefs, "PlayerData")["orbCollected"]);

        // The watched ad rewinds the crash and the run flies on.
        Assert.Contains("Button Clicked: ButtonAds", output);
        Assert.Null(Text(screens[4], "TextContinue"));
        Assert.Null(Text(screens[4], "TextGameOver"));
        Assert.True(Number(Text(screens[5], "TextDistance")) > Number(Text(screens[4], "TextDistance")));
    }

    [Fact]
    public void AnAdSkippedOrFailedEndsTheRun()
    {
        foreach (string result in new[] { "Skipped", "Failed" })
        {
            string screen = LastScreen(StartHere(NewPrefs(), Play + Crash + "click ButtonAds; frames 60; screen; quit", engine =>
            {
                // engine.GetType finds the advertisement class by its full name. Enum.Parse then
                // turns "Skipped" or "Failed" into a member of whatever enum type the static
                // result field has.
                FieldInfo answer = engine.GetType("UnityEngine.Advertisements.Advertisement").GetField("result");
                answer.SetValue(null, Enum.Parse(answer.FieldType, result));
            }));

            Assert.Equal("GAME OVER", Text(screen, "TextGameOver"));
            Assert.Null(Text(screen, "TextContinue"));
        }
    }

    [Fact]
    public void CountdownRunningOutShowsTheGameOverPanelAndCreditsMissionsOnce()
    {
        string prefs = NewPrefs();
        string output = Start(prefs, "frames 30; click ButtonPlay; frames 210; screen; frames 90; key Q; frames 500; screen; frames 200; screen; quit");
        string[] screens = Screens(output);

        Assert.EndsWith("- COMPLETED!", Text(screens[0], "TextMissionCompleted"));
        Assert.NotNull(Text(screens[1], "TextContinueTimer"));
        Assert.Null(Text(screens[2], "TextContinueTimer"));
        Assert.Equal(Text(screens[0], "TextSector"), Text(screens[2], "TextSectorTravelled"));
        Assert.Contains("ButtonRestart/Text: RESTART", screens[2]);

        string[] finished = Regex.Matches(output, "Finished Mission (\\d+)").Select(m => m.Groups[1].Value).ToArray();
        Assert.True(finished.Length >= 2);
        // Assert.Equal compares the two sequences element by element, so any id that is logged
        // twice fails: ["3", "5"] passes, but ["3", "3"] does not.
        Assert.Equal(finished.Distinct(), finished);
        Assert.Equal(1, (int)Saved(prefs, "Mission" + finished[0])["isFinished"]);
    }

    [Fact]
    public void RestartStartsANewRunFromTheStartLine()
    {
        // Each run passes both near misses.
        string prefs = NewPrefs();
        string output = Start(prefs, Play + Crash + "click ButtonEndRun; frames 60; click ButtonRestart; frames 40; screen; frames 260; screen; " + Crash + "click ButtonEndRun; frames 60; quit");
        string[] screens = Screens(output);

        Assert.Contains("Restart", output);
        Assert.Null(Text(screens[0], "TextSectorTravelled"));
        Assert.InRange(Number(Text(screens[0], "TextDistance")), 1, 400);
        Assert.Equal("1x", Text(screens[0], "TextMultiplier"));
        Assert.Equal("SECTOR 1", Text(screens[0], "TextSector"));
        Assert.True(Number(Text(screens[1], "TextDistance")) > Number(Text(screens[0], "TextDistance")));
        // Expected to be 2 rather than the 4 of both runs together, since each run passes both
        // near misses, so the saved value is a per-run best.
        Assert.Equal(2f, (float)Saved(prefs, "PlayerData")["maxNearMiss"]);
    }

    [Fact]
    public void MainMenuShowsTheRunsResultsAndPlaysAgain()
    {
        string output = Run(Play + "screen; " + Crash + "click ButtonEndRun; frames 60; click ButtonMain; frames 120; screen; click ButtonPlay; frames 60; screen; quit");
        string[] screens = Screens(output);
        int distance = Number(Text(screens[0], "TextDistance"));

        Assert.Equal("PLAY", Text(screens[1], "ButtonPlay/Text"));
        Assert.Null(Text(screens[1], "TextSectorTravelled"));
        Assert.InRange(Number(Text(screens[1], "TextBestDistance")), distance, distance + 50);
        Assert.Equal("1", Text(screens[1], "TextStatShipDestroyed"));
        Assert.Contains("TextPercentage: 100 %", screens[1]);
        // Only the log after "clicked ButtonMain" is searched. If that text never appears, IndexOf
        // gives -1 and Substring throws, which fails the test.
        Assert.Contains("Buddy: GetScores", output.Substring(output.IndexOf("clicked ButtonMain")));
        Assert.Equal("SECTOR 1", Text(screens[2], "TextSector"));
    }

    [Fact]
    public void QuestsMetInTheRunAreCompletedWhenItStopsOneARun()
    {
        // The second run meets both "First Boost" and "Long Haul" and is stopped by two taps; a short third run
        // meets neither.
        string prefs = NewPrefs();
        // After run two ends, ButtonRestart is clicked twice, and run three crashes after 90
        // frames. Dump [0] is the menu after ButtonMain, and [1] is 30 frames after
        // ButtonRewardMastery.
        string output = Start(prefs, Play + Crash + "click ButtonEndRun; frames 60; click ButtonRestart; frames 300; "
            + Crash + "click ButtonEndRun; frames 60; click ButtonRestart; click ButtonRestart; frames 90; "
            + Crash + "click ButtonEndRun; frames 60; click ButtonMain; frames 120; screen; click ButtonRewardMastery; frames 30; screen; quit");
        string[] screens = Screens(output);

        Assert.Contains("Completed Quest 0", output);
        Assert.Contains("Completed Quest 1", output);
        Assert.DoesNotContain("Completed Quest 2", output);
        // Compared as a string, because Number would read "2/7" as 27.
        Assert.Equal("2/7", Text(screens[0], "QuestMastery/TextQuestCount"));
        Assert.Equal("LONG HAUL", Text(screens[0], "QuestMastery/TextTitle"));
        Assert.Equal("CLAIM", Text(screens[0], "ButtonRewardMastery/Text"));
        Assert.Equal(0, (int)Saved(prefs, "Quest1")["isFinished"]);
        Assert.Equal("+300 ORBS", Text(screens[1], "TextQuestReward"));
        Assert.True(Number(Text(screens[1], "Profile/TextOrbs")) > Number(Text(screens[0], "Profile/TextOrbs")));

        // "Air Strike", with the power path and the destruction path up to it done: on seed 22 the ship picks up a
        // jump charge, then, lined up behind an enemy, hits it three times; the jump button at the top of the ship's
        // hover lifts it just before the third. Without the jump, the same kill on the ground does not complete it.
        foreach (bool jump in new[] { true, false })
        {
            // Enumerable.Range(7, 12) gives ids 7 to 18, so twelve quests are seeded, each with
            // isFinished 0 and its own key as name. The cast to object fits the (string, object)
            // tuples.
            prefs = Prefs(Enumerable.Range(7, 12).Select(id => ("Quest" + id, (object)new { isFinished = 0, name = "Quest" + id })).ToArray());
            // The game gets seed 22, and the two scripts differ only by the ButtonJump click, so
            // the quest 19 result depends on that click alone.
            output = Start(prefs, "frames 30; click ButtonSelectDestruction; frames 2; click ButtonPlay; frames 800; touch left 15; frames 145; touch right 15; "
                + "frames 333; touch left 4; frames 53; touch right 2; frames 47; " + (jump ? "click ButtonJump; " : "") + "frames 60; " + Crash
                + "click ButtonEndRun; frames 60; click ButtonMain; frames 60; quit", "--seed", "22");
            Assert.Contains("Enemy killed at", output);
            Assert.Equal(jump, output.Contains("Completed Quest 19"));
        }
    }

    [Fact]
    public void TheLastAndBestRunsAreKeptAndMarkedOnTheNextRun()
    {
        string prefs = NewPrefs();
        string end = Crash + "click ButtonEndRun; frames 60; click ButtonRestart; ";
        string output = Start(prefs, Play + end + "frames 150; " + end + "frames 60; screen; quit");
        JsonObject saved = Stored(prefs);
        string screen = LastScreen(output);

        float lastEnd = FilmEnd((string)saved["LastRunFilm"]);
        float bestEnd = FilmEnd((string)saved["BestRunFilm"]);
        Assert.InRange(lastEnd, 300f, bestEnd - 1000f);
        Assert.InRange(bestEnd, (float)Saved(prefs, "PlayerData")["shipBestDistance"] - 50f, float.MaxValue);
        // Math.Round rounds halves to even, so an end of 1234.5 is expected to show as 1234.
        Assert.Equal(Math.Round(lastEnd), Number(Text(screen, "TextLastRun")));
        Assert.Equal(Math.Round(bestEnd), Number(Text(screen, "TextHighScore")));
    }

    /// <summary>The distance of a film's last frame (frames are [distance, {id: {x, y, z, ...}}], then the names).</summary>
    static float FilmEnd(string json)
    {
        // The last element holds the names, and its first entry must be "Ship". The result is the
        // largest distance over all the other frames: [[0, ..], [30, ..], [12.5, ..], ["Ship"]]
        // gives 30, and a film with no frames makes Max throw.
        JsonArray film = JsonNode.Parse(json).AsArray();
        Assert.Equal("Ship", (string)film[film.Count - 1][0]);
        return film.Take(film.Count - 1).Max(f => (float)f[0]);
    }
}
