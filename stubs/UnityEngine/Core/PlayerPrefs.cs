// Stand-in for UnityEngine (engine core): PlayerPrefs, kept in persistentDataPath/PlayerPrefs.json (System.Text.Json).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Loaded lazily and again whenever Application.persistentDataPath changes; written by Save (and on quit or pause).
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = Load(path);
                    s_LoadedFrom = path;
                }
                return s_Values;
            }
        }

        private static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(path))
                return values;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (JsonProperty section in doc.RootElement.EnumerateObject())
                    {
                        foreach (JsonProperty p in section.Value.EnumerateObject())
                        {
                            if (section.Name == "ints")
                                values[p.Name] = p.Value.GetInt32();
                            else if (section.Name == "floats")
                                values[p.Name] = p.Value.GetSingle();
                            else if (section.Name == "strings")
                                values[p.Name] = p.Value.GetString();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
            return values;
        }

        public static void Save()
        {
            if (s_Values == null)
                return;
            string path = FilePath;
            // When persistentDataPath has changed since the values were last read, Save writes
            // nothing here; Unity's Save always writes modified prefs, which it does not keep
            // under persistentDataPath.
            if (s_LoadedFrom != path)
                return;
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (string section in new[] { "ints", "floats", "strings" })
                    {
                        w.WriteStartObject(section);
                        foreach (KeyValuePair<string, object> kv in s_Values)
                        {
                            if (kv.Value is int && section == "ints")
                                w.WriteNumber(kv.Key, (int)kv.Value);
                            else if (kv.Value is float && section == "floats")
                                w.WriteNumber(kv.Key, (float)kv.Value);
                            else if (kv.Value is string && section == "strings")
                                w.WriteString(kv.Key, (string)kv.Value);
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        // Forgets what is not saved; the next access reads the file again.
        internal static void Reset()
        {
            s_Values = null;
            s_LoadedFrom = null;
        }
    }
}
