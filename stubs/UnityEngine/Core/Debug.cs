// Stand-in for Unity's Debug (host engine, not rebuilt): one line per message on stdout; errors "ERROR: ", warnings "WARNING: ".
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("WARNING: ", message);
        public static void LogError(object message) => Write("ERROR: ", message);
        public static void LogException(Exception exception) => Write("ERROR: ", exception);
        // The start runs the game as a development build, as the editor does.
        public static bool isDebugBuild => true;

        // An exception prints as one line (type, message, first frame); the full trace goes to stderr.
        private static void Write(string prefix, object message)
        {
            string text;
            if (message is Exception ex)
            {
                string trace = ex.StackTrace ?? "";
                int nl = trace.IndexOf('\n');
                string first = (nl >= 0 ? trace.Substring(0, nl) : trace).Trim();
                text = ex.GetType().FullName + ": " + ex.Message + (first.Length > 0 ? " (" + first + ")" : "");
                Console.Error.WriteLine(ex.ToString());
            }
            else
            {
                text = message == null ? "Null" : (message is Object o && o == null ? "null" : message.ToString());
            }
            Console.Out.WriteLine(prefix + text);
        }
    }
}
