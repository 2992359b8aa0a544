// Stand-in for UnityEngine's PlayerPrefs (Unity cannot run here): a flat JSON object (key -> number or string) in
// Application.persistentDataPath/prefs.json, read on first use and written after every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Values are double (numbers) or string.
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        public static int GetInt(string key, int defaultValue = 0)
        {
            return TryGetNumber(key, out double number) ? (int)number : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            if (!Values.TryGetValue(key, out object value))
            {
                return defaultValue;
            }
            return value is double number ? number.ToString(CultureInfo.InvariantCulture) : (string)value;
        }

        public static void SetInt(string key, int value) => Set(key, (double)value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            using (FileStream stream = File.Create(FilePath))
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in Values)
                {
                    if (pair.Value is double number)
                    {
                        writer.WriteNumber(pair.Key, number);
                    }
                    else
                    {
                        writer.WriteString(pair.Key, (string)pair.Value);
                    }
                }
                writer.WriteEndObject();
            }
        }

        // Forgets the loaded values: the next use reads prefs.json from the (possibly new) data path.
        internal static void Reload()
        {
            values = null;
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = Load();
                }
                return values;
            }
        }

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>();
            string file = FilePath;
            if (!File.Exists(file))
            {
                return loaded;
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                {
                    if (property.Value.ValueKind == JsonValueKind.Number)
                    {
                        loaded[property.Name] = property.Value.GetDouble();
                    }
                    else if (property.Value.ValueKind == JsonValueKind.String)
                    {
                        loaded[property.Name] = property.Value.GetString();
                    }
                }
            }
            return loaded;
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Every SetInt or SetString rewrites prefs.json at once in this stub, unlike Unity,
            // which keeps changes in memory until Save is called or the application quits.
            Save();
        }

        // A stored number, or a stored string that reads as one.
        private static bool TryGetNumber(string key, out double number)
        {
            number = 0;
            if (!Values.TryGetValue(key, out object value))
            {
                return false;
            }
            if (value is double d)
            {
                number = d;
                return true;
            }
            return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
