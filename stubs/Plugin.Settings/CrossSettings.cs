// Stand-in for Xam.Plugins.Settings (not served here): CrossSettings.Current keeps each settings
// file as a JSON object of key -> text value in CrossSettings.Folder, which is
// $PLUGIN_SETTINGS_DIR when set, else "settings" beside the program. The default file is
// settings.json; a fileName argument selects <fileName>.json. Every call reads or writes the file,
// so a test may prepare, read or delete it at any time. The app stores text only, so only the
// string overloads are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> Implementation = new Lazy<ISettings>(() => new FileSettings(), true);

        /// <summary>Where the settings files are kept (test hook: set it before use to isolate a run).</summary>
        public static string Folder { get; set; } =
            Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_DIR") is string dir && dir.Length > 0
                ? dir
                : Path.Combine(AppContext.BaseDirectory, "settings");

        public static bool IsSupported => true;

        public static ISettings Current => Implementation.Value;
    }

    internal sealed class FileSettings : ISettings
    {
        private static readonly object Lock = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) =>
            Read(key, fileName) ?? defaultValue;

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Write(key, value, fileName);

        public void Remove(string key, string fileName = null) => Update(fileName, values => values.Remove(key));

        public void Clear(string fileName = null) => Update(fileName, values =>
        {
            values.Clear();
            return true;
        });

        public bool Contains(string key, string fileName = null)
        {
            lock (Lock) return Load(fileName).ContainsKey(key);
        }

        private static string Read(string key, string fileName)
        {
            lock (Lock) return Load(fileName).TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>Like the real plugin, a null string removes the key.</summary>
        private static bool Write(string key, string value, string fileName)
        {
            if (value == null)
            {
                Update(fileName, values => values.Remove(key));
                return true;
            }
            return Update(fileName, values =>
            {
                var changed = !values.TryGetValue(key, out var old) || old != value;
                values[key] = value;
                return changed;
            });
        }

        private static bool Update(string fileName, Func<Dictionary<string, string>, bool> change)
        {
            lock (Lock)
            {
                var values = Load(fileName);
                var changed = change(values);
                var path = PathOf(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                return changed;
            }
        }

        private static Dictionary<string, string> Load(string fileName)
        {
            var path = PathOf(fileName);
            if (!File.Exists(path)) return new Dictionary<string, string>();
            var text = File.ReadAllText(path);
            return string.IsNullOrWhiteSpace(text)
                ? new Dictionary<string, string>()
                : JsonSerializer.Deserialize<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
        }

        private static string PathOf(string fileName) =>
            Path.Combine(CrossSettings.Folder, (string.IsNullOrEmpty(fileName) ? "settings" : fileName) + ".json");
    }
}
