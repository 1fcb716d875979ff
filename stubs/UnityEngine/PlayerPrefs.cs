// Stand-in for the Unity engine (UnityEngine): PlayerPrefs kept in persistentDataPath/playerprefs.json. Not the real engine.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Key/value store written to playerprefs.json on every change, read on first use after Engine.Reset.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Data;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data == null)
                {
                    s_Data = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        {
                            if (p.Value.Type == JTokenType.Integer)
                            {
                                s_Data[p.Name] = (int)p.Value;
                            }
                            else if (p.Value.Type == JTokenType.Float)
                            {
                                s_Data[p.Name] = (float)p.Value;
                            }
                            else
                            {
                                s_Data[p.Name] = (string)p.Value;
                            }
                        }
                    }
                }
                return s_Data;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Data.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Each Set here writes the whole file at once. Unity keeps changes in memory until
            // Save is called or the application quits.
            Data[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Data[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Data[key] = value;
            Save();
        }

        public static bool HasKey(string key)
        {
            return Data.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Data.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Data.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        internal static void Reset()
        {
            s_Data = null;
        }
    }
}
