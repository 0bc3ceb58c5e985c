// Stand-in for the ad service (Unity Ads, not rebuilt): a plain stand-in that answers no ad shown unless a test's own call sets testResult.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished, Skipped, Failed }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>What Show answers. Failed unless a test sets it itself.</summary>
        public static ShowResult testResult = ShowResult.Failed;

        public static bool isInitialized => true;

        public static bool IsReady() => true;

        /// <summary>Shows no ad: calls the callback at once with testResult.</summary>
        public static void Show(ShowOptions options)
        {
            options?.resultCallback?.Invoke(testResult);
        }
    }
}
