// Stand-in for Xamarin.Essentials (not the real library): the app's data folder (SELSAVIA_DATA_DIR, else a
// folder under the temp dir) and secure storage kept as a JSON file in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SELSAVIA_DATA_DIR");
                dir = string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "Selsavia") : dir;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class SecureStorage
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Values are written here as plain JSON, unlike Xamarin.Essentials, which keeps them
        /// encrypted with the platform's keystore or keychain.
        /// </summary>
        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage.json");

        public static Task SetAsync(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            lock (_lock)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(StorePath, JsonConvert.SerializeObject(values));
            }
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(StorePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StorePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
