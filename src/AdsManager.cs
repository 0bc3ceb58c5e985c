/*
 * Starts a rewarded ad with a result callback, then raises one static event for its outcome:
 * finished, skipped, or failed for any other result.
 */
using System;
using UnityEngine.Advertisements;

/// <summary>
/// Shows rewarded ads through the ad service and reports how each one ended.
/// </summary>
public static class AdsManager
{
    public static event Action onShowFinished;
    public static event Action onShowSkipped;
    public static event Action onShowFailed;

    public static void ShowRewardedAd()
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;
        Advertisement.Show(options);
    }

    private static void HandleShowResult(ShowResult result)
    {
        Action handler;
        switch (result)
        {
        case ShowResult.Finished:
            handler = onShowFinished;
            break;
        case ShowResult.Skipped:
            handler = onShowSkipped;
            break;
        // Any result besides Finished or Skipped is reported as a failure.
        default:
            handler = onShowFailed;
            break;
        }

        // An event with no subscribers is null, so the outcome is dropped silently.
        if (handler != null)
        {
            handler();
        }
    }
}
