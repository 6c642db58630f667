// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in memory and saved as one JSON file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static Dictionary<string, object> s_Values;
        private static readonly object s_Lock = new object();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        internal static void DropCache()
        {
            lock (s_Lock) s_Values = null;
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null) s_Values = LoadFile();
                return s_Values;
            }
        }

        private static Dictionary<string, object> LoadFile()
        {
            Dictionary<string, object> d = new Dictionary<string, object>(StringComparer.Ordinal);
            string path = FilePath;
            if (!File.Exists(path)) return d;
            try
            {
                JObject root = JObject.Parse(File.ReadAllText(path));
                foreach (KeyValuePair<string, JToken> kv in root)
                {
                    JObject entry = kv.Value as JObject;
                    if (entry == null) continue;
                    string type = (string)entry["type"];
                    JToken v = entry["value"];
                    if (type == "int") d[kv.Key] = (int)v;
                    else if (type == "float") d[kv.Key] = (float)(double)v;
                    else if (type == "string") d[kv.Key] = (string)v ?? "";
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return d;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                JObject root = new JObject();
                foreach (KeyValuePair<string, object> kv in s_Values)
                {
                    JObject entry = new JObject();
                    if (kv.Value is int) { entry["type"] = "int"; entry["value"] = (int)kv.Value; }
                    else if (kv.Value is float) { entry["type"] = "float"; entry["value"] = (double)(float)kv.Value; }
                    else { entry["type"] = "string"; entry["value"] = (string)kv.Value; }
                    root[kv.Key] = entry;
                }
                string path = FilePath;
                string tmp = path + ".tmp";
                // Values are written as this JSON file under persistentDataPath; Unity keeps
                // PlayerPrefs in a platform store instead, such as the registry on Windows or a
                // plist on macOS.
                File.WriteAllText(tmp, root.ToString(Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock) return key != null && Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock) if (key != null) Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (s_Lock) Values.Clear();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        private static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (s_Lock) Values[key] = value;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                object v;
                return key != null && Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
            }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock)
            {
                object v;
                return key != null && Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
            }
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                object v;
                return key != null && Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
            }
        }
    }
}
