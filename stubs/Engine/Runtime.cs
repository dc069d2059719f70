// Stand-in for the Unity engine's Application, Debug, PlayerPrefs, Screen and Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer, WebGLPlayer }
    public enum SystemLanguage { English, ChineseSimplified, ChineseTraditional }

    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        /// <summary>
        /// Always LinuxPlayer here, whatever the host, whereas Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Only a LANG value starting with zh_CN gives Chinese, and every other setting gives
        /// English, whereas Unity reads the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("zh_CN") ? SystemLanguage.ChineseSimplified : SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => PlayerLoop.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath => Path.Combine(Application.dataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once, whereas Unity holds changes in memory
            // until PlayerPrefs.Save or application quit.
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, whereas Unity reports the actual window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>Mouse state is set by the driver's tap and drag commands; there is no touch screen.</summary>
    public static class Input
    {
        static bool down, held, up, pendingUp;
        static Vector3 delta;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static Touch[] touches => Array.Empty<Touch>();
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        /// <summary>Mouse X and Y: the pointer's movement this frame in pixels, times the default sensitivity 0.1.</summary>
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? delta.x * 0.1f : axisName == "Mouse Y" ? delta.y * 0.1f : 0f;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        /// <summary>A left click at a screen point: down this frame, up the next.</summary>
        public static void Click(Vector3 screenPoint)
        {
            mousePosition = screenPoint;
            down = held = true;
        }

        /// <summary>The pointer moved by a screen offset with the left button held this frame, released the next.</summary>
        public static void Drag(Vector3 screenDelta)
        {
            mousePosition += screenDelta;
            delta = screenDelta;
            held = pendingUp = true;
        }

        internal static void EndFrame()
        {
            delta = Vector3.zero;
            up = false;
            if (pendingUp) { pendingUp = false; up = true; held = false; }
            if (down) { down = false; pendingUp = true; }
        }
    }
}
