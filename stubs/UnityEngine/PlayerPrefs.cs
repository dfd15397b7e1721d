// Stand-in for UnityEngine.PlayerPrefs: typed (int, string) preferences kept in playerprefs.json in
// the host's data folder (Engine.DataDir), written on every change; float values in the file are kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        static readonly object theLock = new object();
        // Each value is a boxed int, float or string: the type it was stored with.
        static Dictionary<string, object> theValues;
        static string theLoadedDir;

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);

        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");


        public static void DeleteKey(string key)
        {
            lock (theLock) if (Values.Remove(key)) Write();
        }

        /// <summary>The stored value when it has type T, else the default (as Unity does for a type mismatch).</summary>
        static T Get<T>(string key, T defaultValue)
        {
            lock (theLock) return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        static void Set(string key, object value)
        {
            lock (theLock) { Values[key] = value; Write(); }
        }

        /// <summary>The values of the current data folder, (re)loaded when Engine.DataDir changed.</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                var dir = Engine.DataDir;
                if (theValues == null || theLoadedDir != dir)
                {
                    theValues = Load(Path.Combine(dir, FileName));
                    theLoadedDir = dir;
                }
                return theValues;
            }
        }

        // File layout: { "int": { key: n }, "float": { key: x }, "string": { key: "s" } }.
        static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            try
            {
                using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    var root = doc.RootElement;
                    if (root.TryGetProperty("int", out var ints))
                        foreach (var p in ints.EnumerateObject()) values[p.Name] = p.Value.GetInt32();
                    if (root.TryGetProperty("float", out var floats))
                        foreach (var p in floats.EnumerateObject()) values[p.Name] = p.Value.GetSingle();
                    if (root.TryGetProperty("string", out var strings))
                        foreach (var p in strings.EnumerateObject()) values[p.Name] = p.Value.GetString();
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                Engine.Report("prefs", "unreadable " + path + ", starting empty: " + e.Message);
                values.Clear();
            }
            return values;
        }

        // Writes a temporary file and moves it over the old one, so a killed process leaves a whole file.
        static void Write()
        {
            var values = Values;
            Directory.CreateDirectory(theLoadedDir);
            var path = Path.Combine(theLoadedDir, FileName);
            var temp = path + ".tmp";
            using (var stream = File.Create(temp))
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                WriteSection<int>(w, values, "int", (n, v) => w.WriteNumber(n, v));
                WriteSection<float>(w, values, "float", (n, v) => w.WriteNumber(n, v));
                WriteSection<string>(w, values, "string", (n, v) => w.WriteString(n, v));
                w.WriteEndObject();
            }
            File.Move(temp, path, true);
        }

        static void WriteSection<T>(Utf8JsonWriter w, Dictionary<string, object> values, string name, Action<string, T> write)
        {
            w.WriteStartObject(name);
            foreach (var pair in values)
                if (pair.Value is T v) write(pair.Key, v);
            w.WriteEndObject();
        }
    }
}
