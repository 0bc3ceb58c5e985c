// Stand-in for the ad service (Unity Ads, not rebuilt): a plain stand-in that answers no ad shown.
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
        /// <summary>Shows no ad: calls the callback at once with Failed.</summary>
        public static void Show(ShowOptions options)
        {
            options?.resultCallback?.Invoke(ShowResult.Failed);
        }
    }
}
