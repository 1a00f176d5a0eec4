// Stand-in for Xamarin.Essentials' FileSystem, Preferences and SecureStorage (the served 1.8.1
// throws off a phone): the app's data folder is ESSENTIALS_DATA_DIR when set, and preferences and
// secure storage are JSON files in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ESSENTIALS_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Telneria");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>String values kept by key in a JSON file of the app's data folder.</summary>
    internal class KeyValueFile
    {
        private readonly string _name;
        private readonly object _lock = new object();

        public KeyValueFile(string name) => _name = name;

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _name);

        private Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (_lock)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    public static class Preferences
    {
        private static readonly KeyValueFile Store = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Remove(string key) => Store.Set(key, null);
    }

    /// <summary>
    /// Unlike Xamarin.Essentials, which encrypts values with the Android Keystore, this stub keeps
    /// them unencrypted in a JSON file in the data folder.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly KeyValueFile Store = new KeyValueFile("secure_storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        /// <summary>
        /// A null value removes the key in this stub, where Xamarin.Essentials throws
        /// ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var had = Store.Get(key) != null;
            Store.Set(key, null);
            return had;
        }
    }
}
