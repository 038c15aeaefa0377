// Stand-in for the engine's UnityEngine.PlayerPrefs: kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        // one line a key: type letter, key and value, escaped and tab separated
        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null)
                    return _values;
                _values = new Dictionary<string, object>();
                if (!File.Exists(FilePath))
                    return _values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3)
                        continue;
                    var key = Uri.UnescapeDataString(parts[1]);
                    var value = Uri.UnescapeDataString(parts[2]);
                    if (parts[0] == "i")
                        _values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                    else
                        _values[key] = value;
                }
                return _values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        /// <summary>
        /// Nothing reaches the file unless Save is called, whereas Unity also writes preferences to
        /// disk when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p =>
                (p.Value is int ? "i" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t"
                + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }
}
