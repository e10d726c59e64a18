// Stand-in for Unity's UnityEngine.PlayerPrefs: int, float and string values by key, kept in a JSON
// file (PlayerPrefs.FilePath, a host option) that is read on first use and written on Save and on quit.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        private static string filePath = Path.Combine(Path.GetTempPath(), "engine-standin", "playerprefs.json");
        private static Dictionary<string, object> values;

        /// <summary>The JSON file holding the values; setting it makes the next use read that file.</summary>
        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values = null;
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null)
                {
                    return values;
                }
                values = new Dictionary<string, object>();
                if (File.Exists(filePath))
                {
                    foreach (var pair in JObject.Parse(File.ReadAllText(filePath)))
                    {
                        switch (pair.Value.Type)
                        {
                            case JTokenType.Integer:
                                values[pair.Key] = pair.Value.Value<int>();
                                break;
                            case JTokenType.Float:
                                values[pair.Key] = pair.Value.Value<float>();
                                break;
                            default:
                                values[pair.Key] = pair.Value.ToString();
                                break;
                        }
                    }
                }
                return values;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, defaultValue);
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

        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(filePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
