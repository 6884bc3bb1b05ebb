using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PlatformFunc
{
    /// <summary>
    /// The game's platform layer: file storage, achievements and stats, per-frame setup and
    /// installed add-ons. This build runs on a desktop with no store client: storage is the
    /// local disk, stats are kept for the session, and no add-on counts as installed.
    /// </summary>
    public class PlatformFunctionality
    {
        public static PlatformFunctionality Instance { get; } = new PlatformFunctionality();

        public static bool Initialized { get; private set; }

        public static bool Debugging = false;

        /// <summary>
        /// Raised with true when a platform overlay interrupts the game, and false when it closes.
        /// </summary>
        public static event Action<bool> OnGameInterruption;

        public Platform ActivePlatform { get; } = new Platform();

        public void Initialize()
        {
            if (Initialized)
                return;
            ActivePlatform.Storage.IsPrepared = true;
            Initialized = true;
            if (Debugging)
                Debug.Log("PlatformFunc: Initialized");
        }
    }

    public class Platform
    {
        public PlatformStorage Storage { get; } = new PlatformStorage();
        public PlatformUserStats UserStats { get; } = new PlatformUserStats();
        public PlatformSetup Setup { get; } = new PlatformSetup();
        public PlatformApps Apps { get; } = new PlatformApps();
    }

    /// <summary>
    /// Files on the local disk; each call answers through its callback once done.
    /// </summary>
    public class PlatformStorage
    {
        public bool IsPrepared { get; internal set; }

        public void WriteFile(string path, string text, Action<bool> callback)
        {
            Write(path, () => File.WriteAllText(path, text), callback);
        }

        public void WriteFile(string path, byte[] bytes, Action<bool> callback)
        {
            Write(path, () => File.WriteAllBytes(path, bytes), callback);
        }

        public void LoadFileBytes(string path, Action<byte[]> callback)
        {
            callback?.Invoke(File.Exists(path) ? File.ReadAllBytes(path) : null);
        }

        public void LoadFileString(string path, Action<string> callback)
        {
            callback?.Invoke(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        /// <summary>
        /// The names of the files in the folder, without the folder.
        /// </summary>
        public void GetFileNamesInFolder(string folder, Action<string[]> callback)
        {
            callback?.Invoke(Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(Path.GetFileName).ToArray()
                : new string[0]);
        }

        public void DeleteFile(string path, Action<bool> callback)
        {
            bool existed = File.Exists(path);
            if (existed)
                File.Delete(path);
            callback?.Invoke(existed);
        }

        private static void Write(string path, Action write, Action<bool> callback)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                write();
            }
            catch (IOException e)
            {
                Debug.LogWarning("PlatformFunc: could not write " + path + ": " + e.Message);
                callback?.Invoke(false);
                return;
            }
            callback?.Invoke(true);
        }
    }

    /// <summary>
    /// Achievements and stats for this session; each achievement is set once.
    /// </summary>
    public class PlatformUserStats
    {
        private readonly HashSet<string> achievements = new HashSet<string>();
        private readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        public void SetAchievement(string id)
        {
            if (achievements.Add(id))
                Debug.Log("PlatformFunc: achievement " + id);
        }

        public void IndicateAchievementProgress(string id, int current, int max)
        {
            Debug.Log($"PlatformFunc: achievement {id} progress {current}/{max}");
        }

        public void SetStat(string id, int value)
        {
            stats[id] = value;
        }

        public void GetStat(string id, Action<int> callback)
        {
            stats.TryGetValue(id, out int value);
            callback?.Invoke(value);
        }

        public void ClearAllStatsAndAchievements()
        {
            achievements.Clear();
            stats.Clear();
        }
    }

    public class PlatformSetup
    {
        public void Update()
        {
        }

        public void Shutdown()
        {
        }
    }

    /// <summary>
    /// Installed add-ons. No store client runs here, so none is installed.
    /// </summary>
    public class PlatformApps
    {
        internal readonly HashSet<int> installed = new HashSet<int>();

        public bool DLCInstalled(int index, string path, string shorthand)
        {
            return installed.Contains(index);
        }
    }
}
