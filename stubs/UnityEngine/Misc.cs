// Stand-in for the Unity engine: Time, Debug, Application, PlayerPrefs (kept in a file under the
// persistent data path) and Resources (assets the host registers by path).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Host.Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Host.Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Host.Write(LogType.Warning, message); }
        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to link the console entry to
        /// that object.
        /// </summary>
        public static void LogWarning(object message, Object context) { Host.Write(LogType.Warning, message); }
        public static void LogError(object message) { Host.Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Host.Write(LogType.Error, message); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Host.Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Host.Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Host.Write(LogType.Exception, exception); }

        /// <summary>
        /// Draws nothing in this stub; Unity shows the ray in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        static string s_persistentDataPath;

        /// <summary>A folder of this machine that the host sets; by default one under the temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                }
                return s_persistentDataPath;
            }
        }

        internal static string PersistentDataPath
        {
            set
            {
                Directory.CreateDirectory(value);
                s_persistentDataPath = value;
                PlayerPrefs.Reload();
            }
        }

        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }

        /// <summary>
        /// Fixed at true here; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>True once the game has asked to quit; the host ends its run.</summary>
        internal static bool QuitRequested;

        /// <summary>
        /// Only raises a flag and logs in this stub; a Unity player closes, and the editor ignores
        /// the call.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            Host.Write(LogType.Log, "Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload() { s_values = null; }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab <= 0) continue;
                        s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                }
                return s_values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            var sb = new StringBuilder();
            foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            // Rewrites the whole file on every set; Unity keeps values in memory and writes them
            // to its platform store at PlayerPrefs.Save or on quit.
            File.WriteAllText(FilePath, sb.ToString());
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int i;
            return Values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (path != null && s_assets.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            return null;
        }

        /// <summary>The assets of that type in the folder and its subfolders (the Lua package's script loader lists them).</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
            var found = new List<Object>();
            foreach (KeyValuePair<string, Object> entry in s_assets)
            {
                if (entry.Key.StartsWith(folder, StringComparison.Ordinal) && entry.Value != null && systemTypeInstance.IsInstanceOfType(entry.Value)) found.Add(entry.Value);
            }
            return found.ToArray();
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already done; Unity frees the assets
        /// nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
    }
}
