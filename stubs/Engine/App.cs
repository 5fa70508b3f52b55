// Stand-in for the Unity engine: Time, Input, KeyCode, Application, Screen, Cursor and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, fixedD, realD;
        internal static float dt;
        internal static bool inFixed;
        public static float time { get { return (float)(inFixed ? fixedD : timeD); } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float realtimeSinceStartup { get { return (float)realD; } }
        public static int frameCount { get; internal set; }
        internal static void Reset()
        {
            timeD = fixedD = realD = 0; dt = 0f; inFixed = false; frameCount = 0;
            fixedDeltaTime = 0.02f; timeScale = 1f; maximumDeltaTime = 1f / 3f;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void SetKey(KeyCode key, bool isDown)
        {
            if (isDown && held.Add(key)) pressed.Add(key);
            if (!isDown && held.Remove(key)) released.Add(key);
        }
        public static void SetAxisRaw(string axis, float value) { axes[axis] = value; }
        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(pressed); up = new HashSet<KeyCode>(released);
            pressed.Clear(); released.Clear();
        }
        internal static void Reset() { held.Clear(); pressed.Clear(); released.Clear(); down.Clear(); up.Clear(); axes.Clear(); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Y = 121,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftAlt = 308, Menu = 319,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
        JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton14 = 344, JoystickButton15 = 345,
        Joystick1Button0 = 350, Joystick1Button1 = 351
    }

    public enum RuntimePlatform { WindowsEditor = 7, Android = 11 }

    public static class Application
    {
        public static string dataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static string persistentDataPath { get; set; }
        public static RuntimePlatform platform { get; set; }
        /// <summary>
        /// Always true in this stub; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only sets the host's QuitRequested flag; Unity's Quit shuts the player down, and is
        /// ignored in the editor.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        public static void LoadLevel(string name) { LoadLevelAsync(name); }
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            EngineHost.pendingScene = levelName;
            return EngineHost.pendingOp = new AsyncOperation();
        }
        internal static void Reset()
        {
            dataPath = Directory.GetCurrentDirectory();
            streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
            persistentDataPath = Path.Combine(Path.GetTempPath(), "persistent");
            platform = RuntimePlatform.Android;
        }
        static Application() { Reset(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool lockCursor { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public sealed class WWW : IDisposable
    {
        public bool isDone { get { return true; } }
        public string error { get; }
        public byte[] bytes { get; }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
        public WWW(string url)
        {
            try
            {
                if (url.StartsWith("jar:file://"))
                {
                    string rest = url.Substring("jar:file://".Length);
                    int bang = rest.IndexOf("!/");
                    using (var zip = ZipFile.OpenRead(rest.Substring(0, bang)))
                    {
                        var e = zip.GetEntry(rest.Substring(bang + 2)) ?? throw new FileNotFoundException("entry not found: " + url);
                        using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); bytes = m.ToArray(); }
                    }
                }
                else if (url.StartsWith("file://")) bytes = File.ReadAllBytes(url.Substring("file://".Length));
                else error = "unsupported URL: " + url;
            }
            catch (Exception e) { error = e.Message; }
        }
        public void Dispose() { }
    }
}
