// Stand-in for Unity's Input, Touch, TouchPhase, KeyCode, Screen and Application (host engine, not rebuilt).
using UnityEngine.Hosting;

namespace UnityEngine
{
    // Keys pressed and touches set by the host (Runtime.PressKey / SetTouches) count for the next Step only.
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Runtime.keysDown.Contains(key);
        public static bool GetKey(KeyCode key) => Runtime.keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButton(int button) => false;
        public static int touchCount => Runtime.touches.Length;
        public static Touch GetTouch(int index) => Runtime.touches[index];
        public static Touch[] touches => (Touch[])Runtime.touches.Clone();
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96f;
        public static int sleepTimeout { get; set; }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath => System.IO.Directory.GetCurrentDirectory();
        public static string version => "1.0";
        public static bool runInBackground { get; set; }
        public static void Quit() => Runtime.Quit();
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
