// Stand-in for the Xam.Plugins.Settings package (the platform settings store): keeps each settings file as JSON on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Settings stored as one JSON file of text values per settings file name, in <see cref="Folder"/>.
    /// Every call reads the file and every change writes it, so separate instances share the values.
    /// </summary>
    public class SettingsImplementation : ISettings
    {
        /// <summary>The environment variable that names the settings folder.</summary>
        public const string FolderVariable = "PLUGIN_SETTINGS_FOLDER";

        private const string DefaultFileName = "Settings";
        private static readonly object _fileLock = new object();

        /// <summary>
        /// The folder of the settings files: from <see cref="FolderVariable"/>, else a folder under the
        /// user's local app data. The host may set it before the app starts.
        /// </summary>
        public static string Folder { get; set; } =
            Environment.GetEnvironmentVariable(FolderVariable)
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings");

        /// <inheritdoc/>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Read(fileName).TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <inheritdoc/>
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            var value = GetValueOrDefault(key, (string)null, fileName);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc/>
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null)
        {
            var value = GetValueOrDefault(key, (string)null, fileName);
            return value == null ? defaultValue : long.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc/>
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
        {
            var value = GetValueOrDefault(key, (string)null, fileName);
            return value == null ? defaultValue : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <inheritdoc/>
        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (_fileLock)
            {
                var values = Read(fileName);
                values[key] = value;
                Write(fileName, values);
            }
            return true;
        }

        /// <inheritdoc/>
        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return AddOrUpdateValue(key, value.ToString(CultureInfo.InvariantCulture), fileName);
        }

        /// <inheritdoc/>
        public bool AddOrUpdateValue(string key, long value, string fileName = null)
        {
            return AddOrUpdateValue(key, value.ToString(CultureInfo.InvariantCulture), fileName);
        }

        /// <inheritdoc/>
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null)
        {
            return AddOrUpdateValue(key, value.ToString("o", CultureInfo.InvariantCulture), fileName);
        }

        /// <inheritdoc/>
        public void Remove(string key, string fileName = null)
        {
            lock (_fileLock)
            {
                var values = Read(fileName);
                if (values.Remove(key))
                {
                    Write(fileName, values);
                }
            }
        }

        /// <inheritdoc/>
        public bool Contains(string key, string fileName = null)
        {
            return Read(fileName).ContainsKey(key);
        }

        private static string PathOf(string fileName)
        {
            return Path.Combine(Folder, (fileName ?? DefaultFileName) + ".json");
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            lock (_fileLock)
            {
                var path = PathOf(fileName);
                if (!File.Exists(path))
                {
                    return new Dictionary<string, string>();
                }
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
            }
        }

        private static void Write(string fileName, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf(fileName), JsonSerializer.Serialize(values));
        }
    }
}
