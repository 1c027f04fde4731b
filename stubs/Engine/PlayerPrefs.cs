// Stand-in for the Unity engine: PlayerPrefs, kept in <PLAYER_DATA>/prefs.json (default ./player-data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs; // int, float or string; null until read

        internal static string Folder
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PLAYER_DATA");
                return string.IsNullOrEmpty(p) ? Path.Combine(Directory.GetCurrentDirectory(), "player-data") : p;
            }
        }
        static string FilePath => Path.Combine(Folder, "prefs.json");
        internal static void Forget() => prefs = null;

        // A number with a point or an exponent is a float, else an int.
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return prefs;
                using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    var v = p.Value;
                    if (v.ValueKind == JsonValueKind.String) prefs[p.Name] = v.GetString();
                    else if (v.ValueKind == JsonValueKind.Number)
                        prefs[p.Name] = v.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 ? v.GetSingle() : (object)v.GetInt32();
                }
                return prefs;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Folder);
            using var s = File.Create(FilePath);
            using var w = new Utf8JsonWriter(s, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            w.WriteStartObject();
            foreach (var kv in Prefs)
            {
                w.WritePropertyName(kv.Key);
                if (kv.Value is string str) w.WriteStringValue(str);
                else if (kv.Value is int i) w.WriteNumberValue(i);
                else
                {
                    var f = (float)kv.Value;
                    var r = float.IsFinite(f) ? f.ToString("R", CultureInfo.InvariantCulture) : "0";
                    w.WriteRawValue(r.IndexOfAny(new[] { '.', 'E' }) >= 0 ? r : r + ".0");
                }
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Unity keeps changes in memory until Save or quit, but this stub rewrites the whole file
        /// on every set.
        /// </summary>
        static void Put(string key, object value) { Prefs[key] = value; Save(); }

        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => Prefs.TryGetValue(key, out var v) && v is float f ? f : v is int i ? i : 0f;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        /// <summary>
        /// DeleteKey and DeleteAll also rewrite the file at once, where Unity leaves that to Save.
        /// </summary>
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }
}
