// Stand-in for Plugin.Settings (Xam.Plugins.Settings): CrossSettings.Current is a key/value store kept in
// $NORMETIA_DATA/settings.json (default <LocalApplicationData>/NormeTia), written on every change and
// read back at the next start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, DateTime value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static FileSettings current;

        // One store per storage root, so a changed NORMETIA_DATA opens that phone's settings.
        public static ISettings Current
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("NORMETIA_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NormeTia");
                var file = Path.Combine(root, "settings.json");
                lock (typeof(CrossSettings))
                {
                    if (current == null || current.FileName != file)
                        current = new FileSettings(file);
                    return current;
                }
            }
        }
    }

    class FileSettings : ISettings
    {
        readonly Dictionary<string, string> values;

        public FileSettings(string file)
        {
            FileName = file;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        public string FileName { get; }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, v => v);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            Get(key, defaultValue, v => DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("O", CultureInfo.InvariantCulture));

        public void Clear()
        {
            lock (values)
            {
                values.Clear();
                Save();
            }
        }

        T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? parse(value) : defaultValue;
        }

        bool Set(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                Save();
            }
            return true;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllText(FileName, JsonSerializer.Serialize(values));
        }
    }
}
