// Stand-in for UnityEngine.PlayerPrefs: int/float/string values per key, persisted as JSON to
// <Application.persistentDataPath>/PlayerPrefs.json on Save() and when the application quits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath) && JsonNode.Parse(File.ReadAllText(FilePath)) is JsonObject root)
                        foreach (var kv in root)
                        {
                            if (!(kv.Value is JsonObject entry)) continue;
                            string type = (string)entry["type"];
                            var v = entry["value"];
                            if (type == "int") values[kv.Key] = (int)v;
                            else if (type == "float") values[kv.Key] = (float)v;
                            else values[kv.Key] = (string)v;
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var root = new JsonObject();
            foreach (var kv in Values)
            {
                var entry = new JsonObject();
                if (kv.Value is int i) { entry["type"] = "int"; entry["value"] = i; }
                else if (kv.Value is float f) { entry["type"] = "float"; entry["value"] = f; }
                else { entry["type"] = "string"; entry["value"] = (string)kv.Value; }
                root[kv.Key] = entry;
            }
            // Every platform writes this one JSON file, whereas Unity keeps preferences in the
            // registry on Windows and in a plist on macOS.
            File.WriteAllText(FilePath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        // Drops the in-memory copy so the next access reads the file again (for tests).
        internal static void Reload() { values = null; }
    }
}
