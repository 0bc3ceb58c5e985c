using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static GameRun;

// A run from the main menu on the short fixed track (start/Track.cs), played through the start
// program: the ship starts at z = 0 and flies 300 units a second, near misses at z = 700 and 1400,
// a boost pad at 1000, a ramp at 1800, the exit point at 3000 and the warp gate at 3800.
public class RunTests
{
    const string Play = "frames 30; click ButtonPlay; ";

    /// <summary>The output up to each `screen` block's end, block by block (the log lines before a
    /// block come with it; only the block's lines name a path).</summary>
    static string[] Screens(string output)
    {
        return output.Split("\n--");
    }

    static int Number(string screen, string name)
    {
        return int.Parse(Text(screen, name), NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void RunStartsFromTheMenuAndCountsDistanceScoreAndMissions()
    {
        string output = Run("frames 30; screen; click ButtonPlay; frames 20; screen; frames 40; screen; frames 60; screen");
        string[] s = Screens(output);

        Assert.Null(Text(s[0], "TextSector"));
        // The HUD is fading in.
        Assert.Equal("SECTOR 1", Text(s[1], "TextSector"));
        Assert.True(Number(s[2], "TextDistance") > Number(s[1], "TextDistance"));
        Assert.True(Number(s[2], "TextScore") > Number(s[1], "TextScore"));
        Assert.True(Number(s[1], "TextDistance") > 0);
        // Each daily mission set holds a distance, sector, multiplier or jump mission, which this
        // stretch completes: its target was registered for the run.
        Assert.Matches(" - COMPLETED!$", Text(s[3], "TextMissionCompleted"));
        Assert.Contains("Finished Mission", output);
    }

    [Fact]
    public void NearMissBoostPadRampAndSteering()
    {
        string output = Run(Play + "frames 144; screen; frames 62; screen; frames 60");
        string[] s = Screens(output);
        Assert.Equal("NEAR MISS!", Text(s[0], "TextStatus"));
        Assert.Equal("5000", Text(s[0], "TextStatusInfo"));
        Assert.Equal("1x", Text(s[0], "TextMultiplier"));
        Assert.Equal("BOOST!", Text(s[1], "TextStatus"));
        Assert.Equal("10000", Text(s[1], "TextStatusInfo"));
        Assert.Equal("2x", Text(s[1], "TextMultiplier"));
        // The ramp after the pad launches one jump.
        Assert.Single(Regex.Matches(output, "^jumping$", RegexOptions.Multiline));

        // Held left from the start, the ship flies wide of the pad and the ramp; the HUD tilts with the steering,
        // and the release after a full hold of over two seconds rolls the ship.
        output = Run(Play + "touch left 180; pose InGamePanel; frames 180; screen; frames 90");
        string steered = LastScreen(output);
        Assert.Contains("/InGamePanel pose (0.00, 0.00, 0.00) (0.0, 5.0, 0.0)", output);
        Assert.Contains("Stop Rotate 410", output);
        Assert.True(Number(steered, "TextDistance") > 1000);
        Assert.Null(Text(steered, "TextStatus"));
        Assert.Equal("1x", Text(steered, "TextMultiplier"));
        Assert.DoesNotContain("jumping", output);
    }

    // Seeds: the runs below depend on where the random rows, power-ups and enemies land; any
    // change to what draws random numbers before them needs the seeds or the steering picked anew.

    [Fact]
    public void OrbRowsAndMagnet()
    {
        // Seed 0: an orb row at x = -46 (z 400..600) and a magnet at x = -26, z = 1200.
        string output = Run(Play + "frames 10; touch left 6; frames 115; screen; touch right 3; frames 110; touch right 5; screen; "
            + "key L; frames 381; screen");
        string[] s = Screens(output);
        Assert.Equal("3 ORBS", Text(s[0], "TextOrbCount"));
        Assert.Equal("MAGNET!", Text(s[1], "TextStatus"));
        // Key L's sector intro lays a new row at random x; the magnet brings it to the ship,
        // and the tenth orb raises the multiplier.
        Assert.Equal("11 ORBS", Text(s[2], "TextOrbCount"));
        Assert.Equal("2x", Text(s[2], "TextMultiplier"));
        Assert.InRange(double.Parse(Text(s[2], "MagnetTimer"), CultureInfo.InvariantCulture), 0.1, 7.9);
    }

    [Fact]
    public void InvincibilityCarriesTheShipThroughAnObstacle()
    {
        // Seed 114: an invincibility power-up at x = -25, z = 1200, right in front of the obstacle at
        // x = -25, z = 1400; the ship is steered onto that line.
        const string script = Play + "frames 10; touch left 4; frames 243; screen; frames 30; screen; frames 120; screen";
        string output = Run(script, "--seed", "114");
        string[] s = Screens(output);
        Assert.Equal("INVINCIBLE!", Text(s[0], "TextStatus"));
        Assert.Equal("10000", Text(s[0], "TextStatusInfo"));
        Assert.True(double.Parse(Text(s[1], "InvinsibleTimer"), CultureInfo.InvariantCulture)
            > double.Parse(Text(s[2], "InvinsibleTimer"), CultureInfo.InvariantCulture));
        Assert.True(Number(s[2], "TextDistance") > 2000);
        Assert.DoesNotContain("<b>GameOver</b>", output);

        // Seed 0 puts a magnet elsewhere: the same flight ends at the obstacle.
        Assert.Contains("<b>GameOver</b>", Run(script));
    }

    [Fact]
    public void EnemiesAreOvertakenAndShotDown()
    {
        // Seed 22: an enemy swoops in after the warp 11 to the left of the ship's line and is locked;
        // the ship steers onto its line, passes another enemy and closes in until its shots kill it.
        string output = Run(Play + "frames 1215; touch left 3; frames 160; screen; frames 120; screen; frames 40; screen; "
            + "key Q; frames 400; click ButtonEndRun; frames 60; click ButtonRestart; frames 100; screen; "
            + "frames 980; touch right 40; frames 390; screen", "--seed", "22");
        string[] s = Screens(output);
        Assert.Equal("OVERTAKE!", Text(s[0], "TextStatus"));
        Assert.Null(Text(s[1], "enemyScoreText"));
        Assert.Contains("Enemy killed at", s[2]);
        Assert.Equal("500", Text(s[2], "enemyScoreText"));
        // Its scattered orbs fly to the ship: one burst, though both shots of a pair land in the killing step.
        Assert.Equal("10 ORBS", Text(s[2], "TextOrbCount"));
        // The kill's score stays with its run: the next one scores its distance alone.
        Assert.Equal(Number(s[3], "TextDistance"), Number(s[3], "TextScore"));
        // The next run's kill shows its pop-up as well.
        Assert.Contains("Enemy killed at", s[4]);
        Assert.Matches("/enemyScoreText(\\(Clone\\))?: 500", s[4]);

        // A short swerve loses the lock and finds it again within a firing interval: only the new
        // opening burst fires, its three pairs in flight.
        output = Run(Play + "frames 1222; touch right 2; frames 10; touch left 3; frames 18; pose Projectile(Clone)", "--seed", "22");
        Assert.Equal(6, Regex.Matches(output, "/Projectile\\(Clone\\) pose ").Count);

        // Seed 2: an enemy swooping in hits the ship and blows up there; the end of its swoop does not
        // bring it back to fly on.
        string[] crashed = Poses(Run(Play + "frames 1060; pose EnemyShip(Clone); frames 20; pose EnemyShip(Clone)", "--seed", "2"), "EnemyShip(Clone)")
            .Where(p => p.StartsWith("(5.00,")).ToArray();
        Assert.Equal(2, crashed.Length);
        Assert.Equal(crashed[0], crashed[1]);
    }

    [Fact]
    public void ExitPointChangesTheSectorAndKeyLJumpsToSeven()
    {
        string prefs = NewPrefs();
        string output = Start(prefs, Play + "frames 100; pose ImageSectorEnd; frames 200; screen; pose ImageSectorEnd; frames 60; screen; key L; frames 5; screen; key Q; frames 30; quit");
        string[] s = Screens(output);
        Assert.Equal("SECTOR 1", Text(s[0], "TextSector"));
        // The sector-end marker stands at the exit point ahead and comes down the screen as the ship nears it.
        MatchCollection marker = Regex.Matches(output, "ImageSectorEnd pose .* anchored \\([-0-9.]+, ([-0-9.]+)\\) size \\(8.00, 30.00\\)");
        Assert.Equal(2, marker.Count);
        Assert.True(double.Parse(marker[1].Groups[1].Value, CultureInfo.InvariantCulture) < double.Parse(marker[0].Groups[1].Value, CultureInfo.InvariantCulture));
        Assert.Equal("SECTOR 2", Text(s[1], "TextSector"));
        Assert.Equal("SECTOR 7", Text(s[2], "TextSector"));
        // The crash saves the records: sector 7 is the farthest reached.
        Assert.Contains("farthestSector\\\":7.0", File.ReadAllText(prefs));
    }

    [Fact]
    public void WarpGateSurgesTheShipToSectorThreeOnEveryRun()
    {
        string output = Run(Play + "frames 420; screen; frames 240; screen; "
            + "key Q; frames 400; click ButtonEndRun; frames 60; click ButtonRestart; frames 480; screen; frames 240; screen");
        string[] s = Screens(output);
        Assert.Equal(2, Regex.Matches(output, "Starting Warp").Count);
        for (int run = 0; run < 4; run += 2)
        {
            Assert.Equal("SECTOR 2", Text(s[run], "TextSector"));
            Assert.Equal("SECTOR 3", Text(s[run + 1], "TextSector"));
            // TerrainManager's warp distance is 5000.
            Assert.True(Number(s[run + 1], "TextDistance") >= 5000);
        }
    }

    [Fact]
    public void DaySixRewardStartsTheRunWithAHeadStart()
    {
        // The sixth day's reward is claimed: the run starts boosted (three times the speed) and invincible.
        string prefs = Prefs(("DailyRewardStreak", 6), ("DailyRewardTimestamp", DateTime.Now.AddHours(-1).ToString()),
            ("DailyReward5", new { isClaimed = 1, id = 6, name = "DailyReward5" }));
        string boosted = LastScreen(Start(prefs, Play + "frames 40; screen"));
        string plain = LastScreen(Run(Play + "frames 40; screen"));

        Assert.Equal("INVINCIBLE!", Text(boosted, "TextStatus"));
        Assert.True(Number(boosted, "TextDistance") > 2 * Number(plain, "TextDistance"));
    }

    [Fact]
    public void JumpButtonSpendsAJumpCharge()
    {
        // The power path is finished, so power-ups may be jump charges; seed 9 puts one at x = -5, z = 1200.
        string prefs = Prefs(Enumerable.Range(7, 7).Select(id => ("Quest" + id, (object)new { isFinished = 0, name = "Quest" + id })).ToArray());
        string output = Start(prefs, Play + "frames 10; touch left 2; frames 260; screen; click ButtonJump; frames 2; screen; click ButtonJump; frames 2", "--seed", "9");
        string[] s = Screens(output);

        Assert.Equal("x1", Text(s[0], "TextJumpCount"));
        Assert.Equal("x0", Text(s[1], "TextJumpCount"));
        // Only the click with a charge jumps.
        Assert.Equal(new[] { "jumping", "" }, Regex.Matches(output, "clicked ButtonJump\n(jumping)?").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void QuestNotifierShowsWhenTheRunMeetsTheQuest()
    {
        // With "No Hands" done, the boost pad meets "First Boost" during the run. "No Hands" itself is met from the
        // start, so a new player's run shows nothing.
        string prefs = Prefs(("Quest0", new { isFinished = 0, name = "Quest0" }));
        const string script = Play + "frames 200; screen; frames 30; screen";

        string[] s = Screens(Start(prefs, script));
        Assert.Null(Text(s[0], "TextQuestCompleted"));
        Assert.Equal("QUEST COMPLETED!", Text(s[1], "TextQuestCompleted"));
        Assert.DoesNotContain("TextQuestCompleted", Run(script));
    }

    /// <summary>The pose lines of NAME in the output, in order.</summary>
    static string[] Poses(string output, string name)
    {
        MatchCollection m = Regex.Matches(output, "/" + Regex.Escape(name) + " pose (.*)");
        string[] poses = new string[m.Count];
        for (int i = 0; i < m.Count; i++)
        {
            poses[i] = m[i].Groups[1].Value.Trim();
        }
        return poses;
    }

    [Fact]
    public void TrackPiecesAnimateNearTheShipAndResetPastIt()
    {
        // The entry points animate once the ship is 1100..1400 units short of them (z 2200 and
        // 2600), and are put back once it is 1100 past them.
        string output = Run(Play + "frames 20; pose EntryPoint; pose EntryPointMove; pose RotatingRing; pose Camera; "
            + "frames 20; pose RotatingRing; pose Camera; frames 280; pose EntryPoint; pose EntryPointMove; frames 640; pose EntryPoint");
        string[] entry = Poses(output, "EntryPoint");
        string[] mover = Poses(output, "EntryPointMove");
        string[] ring = Poses(output, "RotatingRing");
        string[] cam = Poses(output, "Camera");

        Assert.EndsWith("(0.0, 0.0, 90.0)", entry[0]);
        Assert.EndsWith("(0.0, 0.0, 0.0)", entry[1]);
        Assert.EndsWith("(0.0, 0.0, 90.0)", entry[2]);
        Assert.StartsWith("(150.00, 20.00,", mover[0]);
        Assert.DoesNotMatch("^\\(150.00, 20.00,", mover[1]);
        Assert.NotEqual(ring[0], ring[1]);
        Assert.NotEqual(cam[0], cam[1]);
    }

    [Fact]
    public void PrototypeHovercraftSteersBoostsJumpsAndCrashes()
    {
        // Unsteered it meets the first obstacle (z = 80) and stops there.
        string output = Run("frames 120; screen; frames 60; screen", "--scene", "prototype");
        string[] s = Screens(output);
        Assert.Contains("Hit it", output);
        Assert.Equal(Text(s[0], "TextScore"), Text(s[1], "TextScore"));
        Assert.InRange(int.Parse(Text(s[1], "TextScore")), 70, 80);

        // A held left touch takes it past the obstacle; Space boosts it into the thousands.
        output = Run("touch left 90; key Space; frames 120; screen", "--scene", "prototype");
        Assert.DoesNotContain("Hit it", output);
        Assert.Matches("^[0-9],[0-9]{3}$", Text(LastScreen(output), "TextScore"));

        // Tab lifts it over the obstacle.
        output = Run("frames 20; key Tab; frames 130; screen", "--scene", "prototype");
        Assert.DoesNotContain("Hit it", output);
        Assert.True(int.Parse(Text(LastScreen(output), "TextScore"), NumberStyles.AllowThousands) > 200);
    }
}
