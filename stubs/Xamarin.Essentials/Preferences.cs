// Stand-in for the Xamarin.Essentials package's Preferences, which the served package's
// netstandard build leaves to the phone (it throws there): only the members the phone app calls,
// kept in a JSON file so that they survive a restart. The phone stand-in may set FilePath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Small key/value settings kept by the app across restarts.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Sync = new object();
        private static string _filePath = "preferences.json";

        /// <summary>
        /// The JSON file the preferences are kept in; a relative path is taken from the current
        /// directory. Defaults to preferences.json.
        /// </summary>
        public static string FilePath
        {
            get => _filePath;
            set => _filePath = string.IsNullOrEmpty(value)
                ? throw new ArgumentException("The preferences file path must not be empty.", nameof(value))
                : value;
        }

        /// <summary>
        /// Whether a value is kept under the key.
        /// </summary>
        public static bool ContainsKey(string key)
        {
            lock (Sync)
                return Load().ContainsKey(key);
        }

        /// <summary>
        /// The value kept under the key, or defaultValue when there is none.
        /// </summary>
        public static string Get(string key, string defaultValue)
        {
            lock (Sync)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Keeps the value under the key, written to the file at once; a null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (Sync)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        private static Dictionary<string, string> Load()
        {
            var path = Path.GetFullPath(_filePath);
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }

        private static void Save(Dictionary<string, string> values)
        {
            var path = Path.GetFullPath(_filePath);
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // Written beside the file first, so a stop half-way leaves the old file whole.
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }
    }
}
