using System.Collections;
using UnityEngine;

/// <summary>
/// Tells whether the leaderboard server can be reached. Ping probes BuddyHelper's server address:
/// any answer from the server, even a refusal, means the network is up; no answer means offline.
/// </summary>
public static class InternetChecker
{
    private static string url;

    public static bool HasConnectivity { get; private set; }

    public static void Init()
    {
        HasConnectivity = false;
        url = MonoSingleton<BuddyHelper>.Instance.serverUrl;
    }

    public static IEnumerator Ping()
    {
        // A probe takes a second, so a polling loop asks at most once per second.
        yield return new WaitForSeconds(1f);

        WWW www = new WWW(url);
        yield return www;

        // An HTTP status line means the server answered, whatever it answered.
        HasConnectivity = string.IsNullOrEmpty(www.error) || www.responseHeaders.ContainsKey("STATUS");
    }
}
