/*
 * Passes each call straight to PlayerPrefs with the same key, value and default. Storage, lifetime
 * and the behaviour on missing keys are PlayerPrefs' own.
 */
using UnityEngine;

namespace PlayerPrefsWrapping
{
    /// <summary>
    /// The game's one door to the engine's PlayerPrefs.
    /// </summary>
    public static class PlayerPrefsWrapper
    {
        /// <summary>
        /// A missing key yields the given default, or 0 when the caller passes none.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);

        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

        public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);

        public static void SetFloat(string key, float value) => PlayerPrefs.SetFloat(key, value);

        public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);

        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        public static bool HasKey(string key) => PlayerPrefs.HasKey(key);

        public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

        /// <summary>
        /// Writes pending changes to disk now. Without this call, PlayerPrefs writes them when the
        /// application quits.
        /// </summary>
        public static void Save() => PlayerPrefs.Save();
    }
}
