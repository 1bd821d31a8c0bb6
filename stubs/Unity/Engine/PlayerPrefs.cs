// A stand-in for Unity's PlayerPrefs, written for this project (not Unity's code): the values are kept in
// prefs.json in the data folder, read on first use and written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return s_Store ??= new Store();
            }
        }

        internal static void Reload() => s_Store = null;

        static void Remove(string key) { Data.Ints.Remove(key); Data.Floats.Remove(key); Data.Strings.Remove(key); }

        public static void SetInt(string key, int value) { Remove(key); Data.Ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); Data.Floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); Data.Strings[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

        /// <summary>
        /// Only this call writes the file in this stub, while Unity also writes preferences when
        /// the application quits.
        /// </summary>
        public static void Save()
            => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
    }
}
