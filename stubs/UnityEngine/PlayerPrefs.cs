// Stand-in for the Unity engine's PlayerPrefs: kept in PlayerPrefs.json in the persistent-data
// folder, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string s_File;
        static Dictionary<string, object> s_Values;

        static Dictionary<string, object> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (file != s_File)
            {
                s_File = file;
                s_Values = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
                    : new Dictionary<string, object>();
            }
            return s_Values;
        }

        /// <summary>
        /// Every Set rewrites the whole file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values()[key] = value;
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            if (!Values().TryGetValue(key, out v)) return defaultValue;
            if (typeof(T) == typeof(string)) return v is string ? (T)v : defaultValue;
            return v is string ? defaultValue : (T)System.Convert.ChangeType(v, typeof(T));
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

        public static void DeleteKey(string key)
        {
            Values().Remove(key);
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(s_File, JsonConvert.SerializeObject(Values()));
        }
    }
}
