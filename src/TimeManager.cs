using System;
using UnityEngine;

/// <summary>
/// The game clock in Unix seconds: the server's once BuddyHelper has it, local UTC before. Days
/// are counted from the Unix epoch and drive the daily world rotation; the world indicator shows
/// the day of the week.
/// </summary>
public static class TimeManager
{
    private const long SECONDSPERDAY = 60 * 60 * 24;
    private const string WORLDSEED = "WorldSeed";
    private const string WORLDSEEDSEEN = "WorldSeedSeen";
    private const string WORLDSEEDDAY = "WorldSeedDay";

    // Unix seconds at startup; BuddyHelper sets it from the local clock, then from the server.
    public static long serverStartupTime;
    public static bool hasServerTime;

    // Day of the week, Monday 1 to Sunday 7 (the epoch was a Thursday).
    public static int CurrentDayNumber
    {
        get { return (int)((Today + 3) % 7) + 1; }
    }

    public static long Today
    {
        get { return Now / SECONDSPERDAY; }
    }

    /// <summary>
    /// True when the stored world seed belongs to an earlier day than today. A seed belongs to the
    /// day it was first seen on. BuddyHelper polls this and rotates the world when it turns true,
    /// so the world counts as renewed today from that moment: it is reported once per new day.
    /// </summary>
    public static bool IsWorldOld
    {
        get
        {
            int today = (int)Today;
            string seed = PlayerPrefs.GetString(WORLDSEED, string.Empty);
            int seedDay = PlayerPrefs.GetInt(WORLDSEEDDAY, -1);

            if (seedDay < 0 || seed != PlayerPrefs.GetString(WORLDSEEDSEEN, string.Empty))
            {
                PlayerPrefs.SetString(WORLDSEEDSEEN, seed);
                PlayerPrefs.SetInt(WORLDSEEDDAY, today);
                return false;
            }

            if (seedDay < today)
            {
                PlayerPrefs.SetInt(WORLDSEEDDAY, today);
                return true;
            }

            return false;
        }
    }

    private static long Now
    {
        get
        {
            if (hasServerTime)
            {
                return serverStartupTime + (long)Time.realtimeSinceStartup;
            }
            return (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
        }
    }
}
