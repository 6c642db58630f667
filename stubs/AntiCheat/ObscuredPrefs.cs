// Stand-in for CodeStage Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs): a plain hand-on to UnityEngine.PlayerPrefs, no encryption.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Keeps every value in PlayerPrefs under the caller's key, as written: int, float and string
    /// as themselves, bool as the int 1 or 0, long as its decimal text. So a key written here reads
    /// back the same through PlayerPrefs (and a bool through GetInt, a long through GetString).
    /// </summary>
    public static class ObscuredPrefs
    {
        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }

        public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }

        public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }

        public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
        public static bool GetBool(string key) { return GetBool(key, false); }
        public static bool GetBool(string key, bool defaultValue)
        {
            if (!PlayerPrefs.HasKey(key)) return defaultValue;
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetLong(string key, long value) { PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static long GetLong(string key) { return GetLong(key, 0L); }
        public static long GetLong(string key, long defaultValue)
        {
            if (!PlayerPrefs.HasKey(key)) return defaultValue;
            long value;
            return long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
        public static void Save() { PlayerPrefs.Save(); }
    }
}
