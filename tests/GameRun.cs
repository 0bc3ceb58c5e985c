using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

    /// <summary>Starts the leaderboard stand-in on a free port; returns its process and URL.</summary>
    public static Process StartServer(out string url, int port = 0)
    {
        if (port == 0)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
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

    /// <summary>The lines of the last `screen` block of an output.</summary>
    public static string LastScreen(string output)
    {
        int end = output.LastIndexOf("\n--");
        int start = output.LastIndexOf("\n--", end - 1);
        return output.Substring(start + 1, end - start);
    }
}
