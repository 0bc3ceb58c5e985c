// Stand-in for Unity's Input, Touch, TouchPhase, KeyCode, Screen and Application (host engine, not rebuilt).
using UnityEngine.Hosting;

namespace UnityEngine
{
    // Keys pressed and touches set by the host (Runtime.PressKey / SetTouches) count for the next Step only.
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Runtime.keysDown.Contains(key);
        public static int touchCount => Runtime.touches.Length;
        public static Touch GetTouch(int index) => Runtime.touches[index];
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { Tab = 9, Space = 32, K = 107, L = 108, Q = 113 }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }
}
