/*
 * Tests the global leaderboard end to end in two ways: by running the built game in child
 * processes that read command scripts, and by building a small scene inside the test process and
 * stepping the runtime by hand. The child-process tests start BuddyServer through GameRun, then
 * check the printed screen blocks and the saved PlayerPrefs file. The in-process tests create
 * GameObjects carrying the components the code under test reads, and fill private fields through
 * reflection. They then call Runtime.EndLoad and poll with Until. Shared process state, such as
 * Console.Out and the PLAYERPREFS_FILE variable, is put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

// The global leaderboard against the stand-in backend (stubs/BuddyServer), which starts with twelve demo players:
// Ann Baker 612,400,000 (Facebook id 1001), nova_rider 143,250,000, Ken Ito 58,900,000, ... hoverhawk 5,210,
// Sam Okafor 980, driftling 640.
public class LeaderboardTests
{
    /// <summary>
    /// Prefix of every leaderboard line in a printed screen; Row appends
    /// "LeaderboardRow&lt;index&gt;/&lt;label&gt;: " to it.
    /// </summary>
    const string Board = "Game/MainMenuCanvas/LeaderboardGlobal/";

    /// <summary>
    /// Returns the rest of the first line that starts with this row's label path, or null when no
    /// such line was printed. For example, the line ".../LeaderboardRow0/TextScore: 612,400,000"
    /// gives "612,400,000".
    /// </summary>
    static string Row(string screen, int index, string text)
    {
        // The path is escaped so its slashes and dots match literally, and "(.*)" stops at the
        // newline because "." does not match "\n".
        Match m = Regex.Match(screen, Regex.Escape(Board + "LeaderboardRow" + index + "/" + text + ": ") + "(.*)");
        return m.Success ? m.Groups[1].Value : null;
    }

    [Fact]
    public void MainMenuFillsTheBoardFromTheBackend()
    {
        GameRun.WithServer(url =>
        {
            string screen = GameRun.LastScreen(GameRun.Run("frames 120; screen; quit", "--buddy", url));
            // The place number and its suffix are separate labels, so the first row shows "1" and
            // "ST".
            Assert.Equal(new[] { "ANN B.", "612,400,000", "1", "ST" }, new[] { "TextUsername", "TextScore", "TextNumber", "TextRank" }.Select(t => Row(screen, 0, t)));
            Assert.Equal(new[] { "NOVA_RIDER", "143,250,000", "2", "ND" }, new[] { "TextUsername", "TextScore", "TextNumber", "TextRank" }.Select(t => Row(screen, 1, t)));
            // Joining the number and suffix labels gives a word such as "3" + "RD" = "3RD".
            Assert.Equal("3RD", Row(screen, 2, "TextNumber") + Row(screen, 2, "TextRank"));
            Assert.Equal("10TH", Row(screen, 9, "TextNumber") + Row(screen, 9, "TextRank"));
            // Once the rows are filled, neither the loader nor the error panel may appear in the
            // final screen.
            Assert.DoesNotContain("LeaderboardGlobalLoader", screen);
            Assert.DoesNotContain("LeaderboardGlobalError", screen);
        });
    }

    [Fact]
    public void RetryFillsTheBoardOnceTheBackendIsUp()
    {
        // Takes a port nothing listens on, so the game's first fetch fails. The server is started
        // on this same port later, which makes the URL the game was given work from then on.
        int port = GameRun.FreePort();

        // Commands are written to standard input as the test goes, not passed as a script file.
        // This lets the test act between the two screens.
        ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Start.dll"), "--buddy", "http://127.0.0.1:" + port })
        {
            info.ArgumentList.Add(arg);
        }
        info.Environment["PLAYERPREFS_FILE"] = GameRun.NewPrefs();
        using (Process game = Process.Start(info))
        {
            Process server = null;
            try
            {
                // Both commands go in one write. The embedded newline makes them two command
                // lines.
                game.StandardInput.WriteLine("frames 120\nscreen");
                string line, offline = "";
                // Reads only up to the "--" that closes the first screen block. ReadToEnd would
                // block here, because the game keeps running.
                while ((line = game.StandardOutput.ReadLine()) != null && line != "--")
                {
                    offline += line + "\n";
                }
                Assert.Contains(Board + "LeaderboardGlobalError/ButtonLeaderboardRetry/Text: RETRY", offline);
                // No row line is printed while the backend is unreachable.
                Assert.DoesNotContain("LeaderboardRow0", offline);

                // StartServer waits for the server's first output line, so the retry click is sent
                // only after the server has printed it.
                server = GameRun.StartServer(out string url, port);
                game.StandardInput.WriteLine("click ButtonLeaderboardRetry\nframes 60\nscreen\nquit");
                // ReadToEnd returns once "quit" ends the game and its output closes.
                string online = game.StandardOutput.ReadToEnd() + "--";
                Assert.Equal("ANN B.", Row(online, 0, "TextUsername"));
                Assert.Equal("HOVERHAWK", Row(online, 9, "TextUsername"));
                Assert.DoesNotContain("LeaderboardGlobalError", online);
                // Bounded wait; if it times out, the finally block kills the game.
                Assert.True(game.WaitForExit(60000));
            }
            finally
            {
                // The game is killed only if it is still running. The server stays null when an
                // assertion failed before it was started.
                if (!game.HasExited)
                {
                    game.Kill();
                }
                server?.Kill();
                server?.Dispose();
            }
        }
    }

    [Fact]
    public void ScoresArePostedUnderTheSocialLoginOnlyOneRowPerPlayer()
    {
        GameRun.WithServer(url =>
        {
            string prefs = GameRun.NewPrefs();
            // Every run shares one prefs file, so the saved best score and login carry over
            // between runs. The login fragment is spliced in before the first screen, and frames
            // sets how many frames pass after Play before the Q key is sent.
            Func<string, int, string> run = (login, frames) => GameRun.Start(prefs, "frames 120; " + login + "screen; click ButtonPlay; frames " + frames
                + "; key Q; frames 400; click ButtonEndRun; frames 60; click ButtonMain; frames 120; screen; quit", "--buddy", url);

            // Without a login the run's end posts nothing: the board stays as it was.
            string output = run("", 300);
            // The post attempt is still logged, but the TextScore column of the first and second
            // screens must be identical.
            Assert.Contains("Posting score to Buddy", output);
            string[] screens = GameRun.Screens(output);
            Assert.Equal(GameRun.Texts(screens[0], "TextScore"), GameRun.Texts(screens[1], "TextScore"));

            // Signed in, the best score is posted under the player's own user and ranked in its place; a later start
            // signed in as the same player with a better run moves that same row.
            string earlier = null;
            // Two runs, 300 then 700 frames after Play. Each run's TextHighScore must differ from
            // the previous one.
            foreach (int frames in new[] { 300, 700 })
            {
                string screen = GameRun.LastScreen(run("login 2001; frames 60; ", frames));
                string best = GameRun.Text(screen, "TextHighScore");
                Assert.NotEqual(earlier, best);
                // Thousands separators are removed before parsing: "612,400,000" becomes
                // 612400000. The column must already be in descending order.
                long[] scores = GameRun.Texts(screen, "TextScore").Select(t => long.Parse(t.Replace(",", ""))).ToArray();
                Assert.Equal(scores.OrderByDescending(x => x), scores);
                // Exactly one username equals FACEBOOK_2001, even after two posts.
                Assert.Single(GameRun.Texts(screen, "TextUsername"), "FACEBOOK_2001");
                // That player's row shows the same score text as TextHighScore.
                Assert.Equal(best, Row(screen, Array.IndexOf(GameRun.Texts(screen, "TextUsername"), "FACEBOOK_2001"), "TextScore"));
                earlier = best;
            }
        });
    }

    [Fact]
    public void NextWorldSeedTakesOverWhenTheDayRollsOver()
    {
        string prefs = GameRun.NewPrefs();
        string output = null, url = null;
        // url is captured so the second start can receive the address after WithServer has stopped
        // the server.
        GameRun.WithServer(u => output = GameRun.Start(prefs, "frames 360; quit", "--buddy", url = u));
        JsonNode saved = GameRun.Stored(prefs);
        // Both seeds are stored as strings, and the log line must print them in this order.
        string seed = (string)saved["WorldSeed"], next = (string)saved["NextWorldSeed"];
        Assert.Contains("Using world seed: " + seed + " nextseed: " + next, output);
        Assert.NotEqual(seed, next);

        // The seeds were fetched yesterday; today the stand-in is not running.
        saved["WorldSeedDay"] = (long)saved["WorldSeedDay"] - 1;
        File.WriteAllText(prefs, saved.ToJsonString());
        string screen = GameRun.LastScreen(GameRun.Start(prefs, "frames 120; screen; quit", "--buddy", url));
        Assert.Equal(next, (string)GameRun.Stored(prefs)["WorldSeed"]);
        // The profile indicator must show a day from 1 to 7 followed by a line end.
        Assert.Matches("Profile/TextWorldIndicator: DAY [1-7]\n", screen);
    }

    [Fact]
    public void PutThroughTheBatchEnvelopeChangesTheStoredValue()
    {
        GameRun.WithServer(url =>
        {
            // Calls REST directly. A device is registered first, and its accessToken is sent back
            // as "Buddy <token>" in the Authorization header of every later call.
            REST rest = new REST(url);
            Dictionary<string, string> headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            WWW device = rest.Post("/devices", "{appid: 'test-app', appkey: 'test-app-key', platform: 'REST Client'}", headers);
            headers["Authorization"] = "Buddy " + Result(device.text)["accessToken"];

            // A null error counts as success. The second PUT on the same key must replace the
            // first value, which the GET then confirms.
            Assert.Null(rest.Put("/metadata/app/motd", "{value: 'fly safe'}", headers).error);
            Assert.Null(rest.Put("/metadata/app/motd", "{value: 'mind the gap'}", headers).error);
            Assert.Equal("mind the gap", Result(rest.Get("/metadata/app/motd", headers).text)["value"]);

            // Plain JSON data (double quotes) under a path with a single quote.
            Assert.Null(rest.Put("/metadata/app/pilot's_motd", "{\"value\": \"clear skies\"}", headers).error);
            Assert.Equal("clear skies", Result(rest.Get("/metadata/app/pilot's_motd", headers).text)["value"]);
        });
    }

    /// <summary>
    /// Unwraps the "result" object of a response body. A missing key or a non-object value throws,
    /// which fails the calling test.
    /// </summary>
    static Dictionary<string, object> Result(string json)
    {
        return (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(json))["result"];
    }

    // In-process: a small scene with BuddyHelper pointed at the stand-in (and a leaderboard view with twelve rows).
    static void Set(object target, string field, object value)
    {
        // Looks a field up by name on the target's runtime type, public or not. An unknown name
        // makes GetField return null, and the SetValue call then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static T Get<T>(object target, string field)
    {
        // Same lookup as Set, with the value cast to T.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Creates a GameObject with the given name, parents it under root, and returns the new T
    /// component on it.
    /// </summary>
    internal static T Part<T>(GameObject root, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(root.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Steps the runtime one frame at a time, at most 600 frames, and stops early once done is
    /// true. The final assertion fails the test if the condition never held.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            Runtime.Step();
        }
        Assert.True(done());
    }

    /// <summary>
    /// Opens a load with Runtime.BeginLoad. Every caller here adds the rest of its scene and then
    /// calls Runtime.EndLoad before stepping.
    /// </summary>
    static BuddyHelper Scene(string url, out GameObject root)
    {
        Runtime.BeginLoad();
        root = new GameObject("LeaderboardTest");
        BuddyHelper buddy = Part<BuddyHelper>(root, "BuddyHelper");
        // The server URL is set while the load is still open.
        buddy.serverUrl = url;
        return buddy;
    }

    [Fact]
    public void SocialLoginRefreshesTheBoardAndFindsFriendsScores()
    {
        GameRun.WithServer(url =>
        {
            BuddyHelper buddy = Scene(url, out GameObject root);
            try
            {
                MainMenuUIView view = Part<MainMenuUIView>(root, "Menu");
                view.buttonPlay = Part<Button>(root, "ButtonPlay");
                view.buttonShipSelection = Part<Button>(root, "ButtonShipSelection");
                view.leaderboardGlobalLoader = new GameObject("Loader");
                view.leaderboardGlobalError = new GameObject("Error");
                view.leaderboardGlobalLoader.transform.SetParent(root.transform);
                view.leaderboardGlobalError.transform.SetParent(root.transform);
                view.leaderboardGlobalErrorButton = Part<Button>(root, "ButtonRetry");
                // Twelve matches both the array length and the number of demo players.
                view.leaderboardGlobalCount = 12;
                view.globalLeaderboardElements = new LeaderboardElement[12];
                for (int i = 0; i < 12; i++)
                {
                    LeaderboardElement row = Part<LeaderboardElement>(root, "Row" + i);
                    foreach (string label in new[] { "username", "scoreText", "rankText", "numberText" })
                    {
                        Set(row, label, Part<Text>(row.gameObject, label));
                    }
                    Set(row, "profilePic", Part<RawImage>(row.gameObject, "Pic"));
                    Set(row, "profilePicSprite", Part<Image>(row.gameObject, "Badge"));
                    // Rows start inactive, so the last row becoming active is the sign that the
                    // board was filled.
                    row.gameObject.SetActive(false);
                    view.globalLeaderboardElements[i] = row;
                }
                GlobalLeaderboardUIHelper helper = Part<GlobalLeaderboardUIHelper>(root, "Leaderboard");
                // Seven sprites, one per character of the string; only the count matters. The
                // badges are told apart by reference.
                Sprite[] badges = "SABCDEF".Select(c => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero)).ToArray();
                Set(helper, "rankBadges", badges);
                Runtime.EndLoad();

                Func<int, string, string> text = (i, field) => Get<Text>(view.globalLeaderboardElements[i], field).text;
                // Waits for the first fill, then deactivates every row so the next check sees only
                // the fill that follows the login.
                Until(() => view.globalLeaderboardElements[11].gameObject.activeSelf);
                foreach (LeaderboardElement row in view.globalLeaderboardElements)
                {
                    row.gameObject.SetActive(false);
                }

                helper.UpdateBuddyWithSocial("test-pilot", "facebook-token");
                Until(() => view.globalLeaderboardElements[11].gameObject.activeSelf);
                Assert.True(buddy.isLoggedIn);
                Assert.False(view.leaderboardGlobalLoader.activeSelf);
                // Row index 10 is the 11th place, so its number and suffix read "11TH".
                Assert.Equal("SAM O. 980 11TH", text(10, "username") + " " + text(10, "scoreText") + " " + text(10, "numberText") + text(10, "rankText"));
                Assert.Equal("DRIFTLING 12TH", text(11, "username") + " " + text(11, "numberText") + text(11, "rankText"));
                // Rows 0 to 6 get badges 0 to 6, and row 11 also gets badge 6.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 6 }, new[] { 0, 1, 2, 3, 4, 5, 6, 11 }.Select(i => Array.IndexOf(badges, Get<Image>(view.globalLeaderboardElements[i], "profilePicSprite").sprite)));

                long[] friends = null;
                // One id with a board entry, the signed-in player, and an unknown id. Only the
                // first returns a score; the other two return -1.
                BuddyHelper.GetFriendsScores(new[] { "1001", "test-pilot", "test-stranger" }, scores => friends = scores);
                Until(() => friends != null);
                Assert.Equal(new long[] { 612400000, -1, -1 }, friends);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
        });
    }

    [Fact]
    public void BoardAskedForAsTheServerGoesAwayKeepsItsRowsAndThePlayersPostedBest()
    {
        // The process-wide prefs variable is saved, then pointed at a fresh file for this scene.
        // The finally block restores it.
        string prefsFile = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", GameRun.NewPrefs());
        Process server = GameRun.StartServer(out string url);
        BuddyHelper buddy = Scene(url, out GameObject root);
        // The DataController's playerData lets the test set the best score that goes with the
        // post.
        PlayerData playerData = Part<DataController>(root, "Data").playerData;
        Runtime.EndLoad();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        try
        {
            // Ken Ito (Facebook id 1003, third on the board) signs in and posts a better best.
            BuddyHelper.LoginSocial("1003", "facebook-token");
            Until(() => buddy.isLoggedIn);
            List<object> board = null;
            BuddyHelper.GetScores(12, 0, scores => board = scores);
            Until(() => board != null);
            // The same value is posted below.
            playerData.highestScore = 70000000;
            WWW posted = null;
            BuddyHelper.PostScore(70000000, www => posted = www);
            Until(() => posted != null);

            // The ranking arrives, then the server goes away before the players' names do: the board keeps its rows.
            board = null;
            BuddyHelper.GetScores(12, 0, scores => board = scores);
            // The server is killed right after the second request is made, before any frame is
            // stepped.
            server.Kill();
            server.WaitForExit();
            Until(() => board != null);
            // Index 2 is the third row. Its user entry must now carry the short name form and the
            // posted score.
            Dictionary<string, object> user = (Dictionary<string, object>)((Dictionary<string, object>)board[2])["user"];
            Assert.Equal("Ken I. 70000000", user["name"] + " " + user["score"]);
            // All twelve entries must still be user dictionaries.
            Assert.Equal(12, board.Count(row => row is Dictionary<string, object>));

            // The world seeds and the friends' scores asked for with no server end without an error.
            Console.SetOut(log);
            BuddyHelper.GetWorldSeeds();
            BuddyHelper.GetFriendsScores(new[] { "1001" });
            Runtime.Step();
            Assert.DoesNotContain("ERROR", log.ToString());
        }
        finally
        {
            Console.SetOut(console);
            UnityEngine.Object.DestroyImmediate(root);
            // Killed again here in case an assertion failed before the kill above.
            server.Kill();
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        }
    }

    [Fact]
    public void MetadataIsStoredForTheLoggedInUser()
    {
        GameRun.WithServer(url =>
        {
            BuddyHelper buddy = Scene(url, out GameObject root);
            Runtime.EndLoad();
            try
            {
                BuddyHelper.LoginSocial("test-pilot", "facebook-token");
                Until(() => buddy.isLoggedIn);
                bool posted = false;
                // Stores a string and an integer under one metadata key; the callback only marks
                // that the post has finished.
                BuddyHelper.PostMetadata("settings", new Dictionary<string, object> { { "callsign", "VEGA" }, { "music", 0 } }, () => posted = true);
                Until(() => posted);

                Dictionary<string, object> read = null;
                BuddyHelper.GetMetadata("settings", data => read = data);
                Until(() => read != null);
                // The stored object sits at result.value in the response.
                Dictionary<string, object> value = (Dictionary<string, object>)((Dictionary<string, object>)read["result"])["value"];
                Assert.Equal("VEGA", value["callsign"]);
                // Converting to Int64 accepts whatever integral type the JSON parser returns for
                // 0.
                Assert.Equal(0L, Convert.ToInt64(value["music"]));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
        });
    }
}
