// Stand-in for Unity's PlayerPrefs (host engine, not rebuilt): a JSON dictionary file at $PLAYERPREFS_FILE (default ./playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                return string.IsNullOrEmpty(p) ? "playerprefs.json" : p;
            }
        }

        // Loaded on first use; integers come back as long, floats as double, text as string.
        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? values;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + ex.Message);
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = (long)value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        // A key stored with another type gives the default, as in Unity.
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void Save()
        {
            try
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + ex.Message);
            }
        }
    }
}
