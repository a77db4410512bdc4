// Stand-in for the Unity engine's static services: Application, Debug, Time, Input, Screen,
// PlayerPrefs, SystemInfo, Random and the Profiler. The host sets what the engine would.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        static string dataPathValue = Path.GetFullPath("Assets");
        static string persistentPathValue = Path.Combine(Path.GetTempPath(), "unity-persistent");

        /// <summary>The game's data folder; the host may point it elsewhere.</summary>
        public static string dataPath
        {
            get { return dataPathValue; }
            set { dataPathValue = value; streamingAssetsPath = Path.Combine(value, "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get { return persistentPathValue; }
            set { persistentPathValue = value; PlayerPrefs.Reload(); }
        }

        public static string streamingAssetsPath { get; set; } = Path.Combine(dataPathValue, "StreamingAssets");

        public static bool isEditor { get; set; } = true;

        public static bool isPlaying { get; set; } = true;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxEditor;

        public static string version { get; set; } = "1.0";

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// Unity ignores Quit in the editor, but this stub calls through even though isEditor
        /// defaults to true.
        /// </summary>
        public static void Quit()
        {
            Engine.Quit();
        }
    }

    public static class Debug
    {
        /// <summary>Settable by the host; true by default, as in the editor.</summary>
        public static bool isDebugBuild { get; set; } = true;

        public static event Action<string, LogType> Logged;

        static void Write(LogType type, string message)
        {
            if (type == LogType.Log)
                Console.Out.WriteLine(message);
            else
                Console.Error.WriteLine(type + ": " + message);
            Logged?.Invoke(message, type);
        }

        public static void Log(object message) { Write(LogType.Log, Convert.ToString(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Convert.ToString(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Convert.ToString(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, Convert.ToString(exception)); }
        /// <summary>
        /// This does nothing, while Unity pauses the editor here.
        /// </summary>
        public static void Break() { }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = unscaledDeltaTime = delta;
            time += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> thisFrame = new HashSet<KeyCode>();

        /// <summary>The host's part: the key counts as pressed down in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return thisFrame.Contains(key);
        }

        internal static void BeginFrame()
        {
            thisFrame.Clear();
            thisFrame.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame()
        {
            thisFrame.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName.ToLowerInvariant() + "-device";
        public static string deviceModel { get; set; } = "Stand-in PC";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static string graphicsDeviceVersion { get; set; } = "Null device";
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }

    /// <summary>Player preferences kept in a JSON file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) ? Convert.ToString(v) : defaultValue; }
        /// <summary>
        /// A key stored by SetString goes through Convert.ToInt32 here, so it may parse or throw,
        /// where Unity returns the default for a key of another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) ? Convert.ToInt32(v) : defaultValue; }
        /// <summary>
        /// Every setter writes the file at once, while Unity keeps changes in memory until Save or
        /// quitting.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Real figures of this process's memory.</summary>
    public static class Profiler
    {
        /// <summary>
        /// These figures come from the .NET runtime and the operating system's process counters,
        /// not from Unity's own heaps, so they differ from what the engine reports.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetMonoHeapSizeLong() { return System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64; }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64; }
    }
}
