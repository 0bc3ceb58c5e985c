// Stand-in for Unity's Time (host engine, not rebuilt): simulated 60 frames per second, advanced by Runtime.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        internal static double now, fixedNow, realNow;
        internal static float frameDelta, unscaledFrameDelta;
        internal static bool inFixedStep;
        private static float scale = 1f;

        // Inside FixedUpdate (and WaitForFixedUpdate resumes) deltaTime is the fixed step and time the fixed time, as in Unity.
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float time => (float)(inFixedStep ? fixedNow : now);
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float unscaledTime => (float)realNow;
        public static float realtimeSinceStartup => (float)realNow;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }
    }
}
