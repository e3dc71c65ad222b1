// Stand-in for the Unity engine (UnityEngine): Application, Debug, Screen, Cursor, SleepTimeout, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The data path comes from GAME_DATA_PATH, or else a userdata folder under the working
    /// directory. It is created on first use and cached until ResetPath, which also makes
    /// PlayerPrefs reload. Logging goes to the console, and PlayerPrefs keeps escaped
    /// key=type:value lines in a text file in that folder.
    /// </summary>
    public static class Application
    {
        static string s_path;
        public static string persistentDataPath
        {
            get
            {
                if (s_path != null) return s_path;
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "userdata");
                Directory.CreateDirectory(p);
                return s_path = p;
            }
        }
        internal static void ResetPath() { s_path = null; PlayerPrefs.Reload(); }
        // False while the host runs a scene in edit mode (PlayerLoopRunner.EditMode).
        public static bool isPlaying { get; internal set; } = true;
        public static void Quit() => PlayerLoopRunner.QuitRequested = true;
        /// <summary>
        /// OpenURL only logs the address, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Debug
    {
        static readonly object s_lock = new object();
        static void Write(string prefix, object message) { lock (s_lock) Console.WriteLine(prefix + (message ?? "Null")); }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Error: ", exception);
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }
    public sealed class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('='), colon = line.IndexOf(':', eq + 1);
                        if (eq < 0 || colon < 0) continue;
                        string key = Uri.UnescapeDataString(line.Substring(0, eq)), type = line.Substring(eq + 1, colon - eq - 1), v = line.Substring(colon + 1);
                        s_values[key] = type == "int" ? int.Parse(v, CultureInfo.InvariantCulture) : type == "float" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)Uri.UnescapeDataString(v);
                    }
                return s_values;
            }
        }
        static T Get<T>(string key, T def) => Values.TryGetValue(key, out object v) && v is T t ? t : def;
        /// <summary>
        /// Every set rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Values)
                lines.Add(Uri.EscapeDataString(kv.Key) + "=" + (kv.Value is int i ? "int:" + i.ToString(CultureInfo.InvariantCulture)
                    : kv.Value is float f ? "float:" + f.ToString("R", CultureInfo.InvariantCulture) : "string:" + Uri.EscapeDataString((string)kv.Value)));
            File.WriteAllLines(FilePath, lines);
        }
        internal static void Reload() => s_values = null;
    }
}
