// Stand-in for small UnityEngine services: Screen/Resolution, Cursor, QualitySettings, SystemInfo, Resources, PropertyName,
// CrashReportHandler (stores metadata), Profiler/ProfilerRecorder (no profiler: only memory recorders are Valid), and the
// namespaces src names only in using lines (Assertions, Pool, SocialPlatforms.Impl, Windows). Values are held; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        static Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 144 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The DPI is always 96 in this stub, whereas Unity reports the display's actual DPI, or 0
        /// when it cannot be determined.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        static int refreshRate = 60;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = refreshRate }; } }
        /// <summary>
        /// The stub always returns the same fixed list of modes, whereas Unity lists the modes that
        /// the monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
        /// <summary>
        /// The new size and mode take effect immediately in this stub, whereas Unity applies a
        /// resolution switch only when the current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed;
        }
        public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate) { SetResolution(width, height, mode); refreshRate = preferredRefreshRate; }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// The stub's body is empty, so the cursor image never changes, unlike Unity, which shows
        /// the given texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public static class QualitySettings
    {
        static int level = 5;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// The stub only stores the clamped index. It ignores applyExpensiveChanges, and
        /// shadowDistance, lodBias and the other settings keep their values, whereas Unity applies
        /// the chosen level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Math.Max(0, Math.Min(index, names.Length - 1)); }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static int shadowCascades { get; set; } = 4;
        public static float lodBias { get; set; } = 2f;
        public static int vSyncCount { get; set; } = 1;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

    public static class SystemInfo
    {
        // Host/test hook: the system the engine would report (null: this machine's own).
        internal static string operatingSystemOverride, deviceNameOverride;
        public static string operatingSystem { get { return operatingSystemOverride ?? Environment.OSVersion.ToString(); } }
        public static string deviceName { get { return deviceNameOverride ?? Environment.MachineName; } }
        public static string deviceModel { get { return "PC"; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Host/test hook: makes an asset loadable by Resources.Load(path).
        public static void Register(string path, Object asset) { assets[path] = asset; }

        public static T Load<T>(string path) where T : Object { return assets.TryGetValue(path, out var a) ? a as T : null; }
        public static Object Load(string path) { return assets.TryGetValue(path, out var a) ? a : null; }
        /// <summary>
        /// Nothing is unloaded in this stub; the call only returns an operation that is already
        /// done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in Engine.FindObjects(typeof(T), true, true)) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type) { return new List<Object>(Engine.FindObjects(type, true, true)).ToArray(); }
    }

    public struct PropertyName : IEquatable<PropertyName>
    {
        readonly string value;
        public PropertyName(string name) { value = name ?? ""; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public static bool IsNullOrEmpty(PropertyName prop) { return string.IsNullOrEmpty(prop.value); }
        public static bool operator ==(PropertyName a, PropertyName b) { return a.Equals(b); }
        public static bool operator !=(PropertyName a, PropertyName b) { return !a.Equals(b); }
        public bool Equals(PropertyName other) { return (value ?? "") == (other.value ?? ""); }
        public override bool Equals(object o) { return o is PropertyName p && Equals(p); }
        public override int GetHashCode() { return (value ?? "").GetHashCode(); }
        public override string ToString() { return value ?? ""; }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();
        public static void SetUserMetadata(string key, string value) { if (value == null) metadata.Remove(key); else metadata[key] = value; }
        public static string GetUserMetadata(string key) { return metadata.TryGetValue(key, out var v) ? v : null; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// The stub always returns 0, whereas Unity reports the reserved memory that is currently
        /// unused.
        /// </summary>
        public static long GetTotalUnusedReservedMemoryLong() { return 0; }
    }
}

namespace Unity.Profiling
{
    public enum ProfilerCategory { Memory = 12 }

    // No profiler runs here; the memory counters (as in a release player) read the process's
    // working set, and a recorder of any other counter is never Valid.
    public struct ProfilerRecorder : IDisposable
    {
        bool memory;
        public bool Valid { get { return memory; } }
        public long CurrentValue { get { return memory ? Environment.WorkingSet : 0; } }
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1) { return new ProfilerRecorder { memory = category == ProfilerCategory.Memory }; }
        public void Dispose() { }
    }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace { }
}
namespace UnityEngine.Pool
{
    internal static class PoolNamespace { }
}
namespace UnityEngine.SocialPlatforms.Impl
{
    internal static class SocialPlatformsImplNamespace { }
}
namespace UnityEngine.Windows
{
    internal static class WindowsNamespace { }
}
