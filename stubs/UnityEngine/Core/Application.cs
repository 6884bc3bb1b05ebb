// Stand-in for UnityEngine.Application: paths on this machine (persistentDataPath = $UNITY_PERSISTENT_DATA_PATH or
// ~/.local/share/lake-game), player-like flags, Quit (sets Engine.QuitRequested, sends OnApplicationQuit, raises quitting).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Hugarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get; private set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// Always WindowsPlayer in this stub, whatever system it runs on; Unity reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        /// <summary>
        /// Always NotReachable in this stub; Unity reports the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Lake";
        public static string companyName { get; set; } = "Gamious";

        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                var p = !string.IsNullOrEmpty(env) ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "lake-game");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { var p = Path.Combine(Path.GetTempPath(), "lake-game"); Directory.CreateDirectory(p); return p; } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh")) return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (string.IsNullOrEmpty(c.Name)) return SystemLanguage.English;
                var n = c.IsNeutralCulture ? c.EnglishName : c.Parent.EnglishName;
                return Enum.TryParse(n, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// exitCode is ignored in this stub; Unity's player exits the process with that code.
        /// </summary>
        public static void Quit(int exitCode) { Engine.Quit(); }
        /// <summary>
        /// Only logs the link in this stub; Unity opens it with the system's handler, such as the
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        // Host/test hook: the window gains or loses focus (sends OnApplicationFocus and raises focusChanged).
        public static void SetFocus(bool focused)
        {
            if (isFocused == focused) return;
            isFocused = focused;
            foreach (var o in Object.FindObjectsOfType<MonoBehaviour>()) Engine.CallMessage(o, "OnApplicationFocus", focused);
            focusChanged?.Invoke(focused);
        }

        internal static void RaiseQuitting() { quitting?.Invoke(); }
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h != null) h(condition, stackTrace ?? Environment.StackTrace, type);
        }
        internal static void ResetState() { quitting = null; focusChanged = null; logMessageReceived = null; isFocused = true; targetFrameRate = -1; }
    }
}
