// The start does the Unity host's part: it builds the scene Unity would load (the scene file and the
// prefabs, in code, art left out), runs the player loop of the stand-in engine, and takes typed commands
// (frames, click, key, touch, screen, pose, login, quit) from a script file or stdin. login plays the sign-in
// service (not rebuilt): it hands the game a signed-in id as the game's sign-in code would.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        string buddyUrl = null;
        string sceneName = "game";
        int seed = 0;
        string scriptPath = null;

        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--buddy":
                    buddyUrl = args[++i];
                    break;
                case "--scene":
                    sceneName = args[++i];
                    break;
                case "--seed":
                    seed = int.Parse(args[++i]);
                    break;
                default:
                    if (args[i].StartsWith("--"))
                    {
                        Console.Error.WriteLine("unknown option " + args[i] + " (options: --buddy URL, --scene prototype, --seed N, [script])");
                        return 2;
                    }
                    scriptPath = args[i];
                    break;
            }
        }
        if (sceneName != "game" && sceneName != "prototype")
        {
            Console.Error.WriteLine("unknown scene " + sceneName + " (the game's scene, or --scene prototype)");
            return 2;
        }

        UnityEngine.Random.InitState(seed);

        Runtime.BeginLoad();
        if (sceneName == "prototype")
        {
            Scene.BuildPrototype();
        }
        else
        {
            Scene.BuildGame(buddyUrl);
        }
        Runtime.EndLoad();

        TextReader input = scriptPath != null ? new StreamReader(scriptPath) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            bool more;
            try
            {
                more = Run(line.Trim());
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // A mistyped command (missing or bad argument, unknown key name) is reported and skipped.
                Console.WriteLine("bad command: " + line.Trim());
                more = true;
            }
            if (!more)
            {
                break;
            }
        }

        Runtime.Quit();
        Console.Out.Flush();
        return 0;
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    static bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "frames":
                Runtime.Frames(int.Parse(words[1]));
                break;
            case "click":
                Click(line.Substring(line.IndexOf(' ') + 1).Trim());
                break;
            case "key":
                Runtime.PressKey(Enum.Parse<KeyCode>(words[1]));
                Runtime.Step();
                break;
            case "touch":
                Touch(words[1], int.Parse(words[2]));
                break;
            case "pose":
                Pose(words[1]);
                break;
            case "screen":
                Screen();
                break;
            case "login":
                Login(words[1]);
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        return true;
    }

    /// <summary>Clicks the active, enabled Button (or subclass) on an active GameObject named name.</summary>
    static void Click(string name)
    {
        foreach (GameObject go in Runtime.SceneObjects())
        {
            if (go.name != name || !go.activeInHierarchy)
            {
                continue;
            }
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                Console.WriteLine("clicked " + name);
                button.OnPointerClick(new PointerEventData(null));
                return;
            }
        }
        Console.WriteLine("no active button " + name);
    }

    /// <summary>The sign-in stand-in: once the service answers with the id, the game's sign-in code hands it and its
    /// access token (made up here) to the leaderboard, which logs in to the backend with them.</summary>
    static void Login(string id)
    {
        GlobalLeaderboardUIHelper helper = UnityEngine.Object.FindObjectOfType<GlobalLeaderboardUIHelper>();
        if (helper == null)
        {
            Console.WriteLine("no main menu to sign in from");
            return;
        }
        Console.WriteLine("signed in " + id);
        helper.UpdateBuddyWithSocial(id, "token-" + id);
    }

    /// <summary>Prints where the active objects named name stand: local position and local euler angles, and for a
    /// UI object its anchored position and size.</summary>
    static void Pose(string name)
    {
        foreach (GameObject go in Runtime.SceneObjects())
        {
            if (go.name == name && go.activeInHierarchy)
            {
                string pose = PathOf(go.transform) + " pose " + go.transform.localPosition.ToString("F2") + " " + go.transform.localEulerAngles;
                if (go.transform is RectTransform rect)
                {
                    pose += string.Format(" anchored ({0:F2}, {1:F2}) size ({2:F2}, {3:F2})", rect.anchoredPosition.x, rect.anchoredPosition.y, rect.sizeDelta.x, rect.sizeDelta.y);
                }
                Console.WriteLine(pose);
            }
        }
    }

    /// <summary>Holds one stationary touch on the left or right half for n frames (Began on the first).</summary>
    static void Touch(string side, int frames)
    {
        if (side != "left" && side != "right")
        {
            throw new ArgumentException("touch side: " + side);
        }
        // Screen is 1920 wide: the middle of the left or the right half.
        float x = side == "left" ? 480f : 1440f;
        for (int i = 0; i < frames; i++)
        {
            Touch touch = new Touch();
            touch.position = new Vector2(x, 540f);
            touch.phase = i == 0 ? TouchPhase.Began : TouchPhase.Stationary;
            Runtime.SetTouches(touch);
            Runtime.Step();
        }
    }

    /// <summary>Prints every visible Text (enabled, active, not faded out by its colour, a cross-fade or a parent
    /// CanvasGroup, not scaled to nothing, not moved off the screen) as "path: text", then "--".</summary>
    static void Screen()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject go in Runtime.SceneObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            foreach (Text text in go.GetComponents<Text>())
            {
                if (text.enabled && Visible(text))
                {
                    // A text with line breaks stays on one line, its breaks written as \n.
                    string value = (text.text ?? "").Replace("\r", "").Replace("\n", "\\n");
                    sb.Append(PathOf(go.transform)).Append(": ").Append(value).Append('\n');
                }
            }
        }
        sb.Append("--");
        Console.WriteLine(sb.ToString());
    }

    static bool Visible(Text text)
    {
        Vector2 anchored = text.rectTransform != null ? text.rectTransform.anchoredPosition : Vector2.zero;
        if (Mathf.Abs(anchored.x) >= UnityEngine.Screen.width || Mathf.Abs(anchored.y) >= UnityEngine.Screen.height)
        {
            return false;
        }
        float alpha = text.color.a * text.canvasAlpha;
        for (Transform t = text.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null)
            {
                alpha *= group.alpha;
            }
            if (t.localScale.x == 0f || t.localScale.y == 0f)
            {
                return false;
            }
        }
        return alpha > 0.01f;
    }

    static string PathOf(Transform t)
    {
        string path = t.name;
        for (Transform p = t.parent; p != null; p = p.parent)
        {
            path = p.name + "/" + path;
        }
        return path;
    }
}
