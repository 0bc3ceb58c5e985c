using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the built start program (and the leaderboard stand-in) in child processes, as a player would.
public static class GameRun
{
    static string Dir
    {
        get { return AppContext.BaseDirectory; }
    }

    /// <summary>A fresh, empty PlayerPrefs file path.</summary>
    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
    }

    /// <summary>A fresh PlayerPrefs file holding the entries; records (objects) are stored as JSON strings.</summary>
    public static string Prefs(params (string key, object value)[] entries)
    {
        string prefs = NewPrefs();
        File.WriteAllText(prefs, "{}");
        foreach (var (key, value) in entries)
        {
            Put(prefs, key, value);
        }
        return prefs;
    }

    public static void Put(string prefs, string key, object value)
    {
        JsonObject file = Stored(prefs);
        file[key] = value is string || value is int ? JsonValue.Create(value) : JsonValue.Create(JsonSerializer.Serialize(value));
        File.WriteAllText(prefs, file.ToJsonString());
    }

    /// <summary>Runs the start with the script's lines; returns everything it printed.</summary>
    public static string Start(string prefs, string script, params string[] args)
    {
        string scriptFile = Path.GetTempFileName();
        File.WriteAllText(scriptFile, script.Replace("; ", "\n"));
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(Dir, "Start.dll"));
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.ArgumentList.Add(scriptFile);
        info.Environment["PLAYERPREFS_FILE"] = prefs;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        using (Process process = Process.Start(info))
        {
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the start did not finish");
            return output;
        }
    }

    /// <summary>
    /// Runs the start inside this process, in a load context of its own (fresh statics), after setup has been
    /// called with that context's engine stand-in assembly: the test's own call. Returns everything it printed.
    /// </summary>
    public static string StartHere(string prefs, string script, Action<Assembly> setup)
    {
        string scriptFile = Path.GetTempFileName();
        File.WriteAllText(scriptFile, script.Replace("; ", "\n"));
        HostContext context = new HostContext();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        try
        {
            setup(context.LoadFromAssemblyName(new AssemblyName("UnityEngine")));
            Console.SetOut(output);
            context.LoadFromAssemblyName(new AssemblyName("Start")).EntryPoint.Invoke(null, new object[] { new[] { scriptFile } });
        }
        finally
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", null);
        }
        return output.ToString();
    }

    /// <summary>Loads the game's assemblies anew from the test's folder; the framework's stay shared.</summary>
    class HostContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(Dir, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    /// <summary>Runs the start with a fresh PlayerPrefs file.</summary>
    public static string Run(string script, params string[] args)
    {
        return Start(NewPrefs(), script, args);
    }

    /// <summary>A local port nothing listens on (yet).</summary>
    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Starts the leaderboard stand-in on a free port; returns its process and URL.</summary>
    public static Process StartServer(out string url, int port = 0)
    {
        if (port == 0)
        {
            port = FreePort();
        }
        url = "http://127.0.0.1:" + port;
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(Dir, "BuddyServer.dll"));
        info.ArgumentList.Add(port.ToString());
        info.RedirectStandardOutput = true;
        Process server = Process.Start(info);
        server.StandardOutput.ReadLine();
        return server;
    }

    /// <summary>Runs test with the URL of a fresh leaderboard stand-in, stopped afterwards.</summary>
    public static void WithServer(Action<string> test)
    {
        using (Process server = StartServer(out string url))
        {
            try
            {
                test(url);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
        }
    }

    /// <summary>The lines of the last `screen` block of an output.</summary>
    public static string LastScreen(string output)
    {
        int end = output.LastIndexOf("\n--");
        int start = output.LastIndexOf("\n--", end - 1);
        return output.Substring(start + 1, end - start);
    }

    /// <summary>Every `screen` block of an output: the "path: text" lines just before each "--".</summary>
    public static string[] Screens(string output)
    {
        List<string> screens = new List<string>();
        string block = "";
        foreach (string line in output.Split('\n'))
        {
            if (line == "--")
            {
                screens.Add(block);
            }
            block = Regex.IsMatch(line, "^[^:]*/[^:]*: ") ? block + line + "\n" : "";
        }
        return screens.ToArray();
    }

    /// <summary>The texts of the screen lines whose path ends with /name, in order.</summary>
    public static string[] Texts(string screen, string name)
    {
        return Regex.Matches(screen, "/" + Regex.Escape(name) + ": (.*)").Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>The text of the first screen line whose path ends with /name, trimmed (null if none).</summary>
    public static string Text(string screen, string name)
    {
        return Texts(screen, name).FirstOrDefault()?.Trim();
    }

    /// <summary>The saved PlayerPrefs file.</summary>
    public static JsonObject Stored(string prefs)
    {
        return (JsonObject)JsonNode.Parse(File.ReadAllText(prefs));
    }

    /// <summary>A saved record (DataHandler keeps it as a JSON string under its name).</summary>
    public static JsonNode Saved(string prefs, string key)
    {
        return JsonNode.Parse(Stored(prefs)[key].GetValue<string>());
    }
}
