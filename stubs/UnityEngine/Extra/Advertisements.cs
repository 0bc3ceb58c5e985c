// Stand-in for the ad service (Unity Ads, not rebuilt): a plain stand-in that shows a blank ad and answers that it
// was watched to the end. Only a test's own call sets another answer, to try the skipped and failed paths.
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
        /// <summary>How every ad ends; Finished unless a test sets it.</summary>
        public static ShowResult result = ShowResult.Finished;

        /// <summary>Shows a blank ad: calls the callback at once with the answer.</summary>
        public static void Show(ShowOptions options)
        {
            options?.resultCallback?.Invoke(result);
        }
    }
}
