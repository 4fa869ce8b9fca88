// Stand-in for Xamarin.Essentials' Preferences: key/value settings kept in preferences.json in the app-data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every call reads (and a change rewrites) the file, so the folder in effect at the time is used.
    /// Values are kept as invariant strings; a DateTime as its ToBinary value.
    /// </summary>
    public static class Preferences
    {
        #region Fields

        private static readonly object m_gate = new object();

        #endregion

        #region Methods

        public static bool ContainsKey(string key)
        {
            lock (m_gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            Write(key, null);
        }

        public static void Clear()
        {
            lock (m_gate)
            {
                Save(new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Lacks the real float and sharedName overloads.
        /// </summary>
        public static string Get(string key, string defaultValue) => Read(key, defaultValue, s => s);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

        public static long Get(string key, long defaultValue) => Read(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));

        public static double Get(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

        /// <summary>
        /// Stores <paramref name="value"/>; null removes the key.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, long value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, double value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        private static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (m_gate)
            {
                return Load().TryGetValue(key, out var text) ? parse(text) : defaultValue;
            }
        }

        private static void Write(string key, string value)
        {
            lock (m_gate)
            {
                var values = Load();

                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                Save(values);
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = AppDataFolder.PathOf("preferences.json");

            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            var path = AppDataFolder.PathOf("preferences.json");

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        #endregion
    }
}
