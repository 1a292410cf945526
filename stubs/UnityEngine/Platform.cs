// Stand-in for the Unity engine (not Unity itself): time, the platform (a desktop player, never a
// phone), a portrait 720×1280 screen and mouse input that the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime, time, unscaledTime;
        public static float timeScale = 1;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        IPhonePlayer,
        Android,
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate;

        // PERSISTENT_DATA_PATH, where set, points it elsewhere (tests and tries).
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StackGame");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
    }

    // One mouse button, which also stands for the first finger.
    public static class Input
    {
        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition;
        static bool held, down, up;

        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButton(int button) => held;
        public static bool GetMouseButtonUp(int button) => up;

        // Stand-in only: the host presses or releases before a frame.
        public static void SetMouse(bool press, Vector3 position)
        {
            down = press && !held;
            up = !press && held;
            held = press;
            mousePosition = position;
        }

        internal static void EndFrame()
        {
            down = up = false;
        }
    }
}
