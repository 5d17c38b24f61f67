// Stand-in for Xam.Plugins.Settings (Plugin.Settings): a key/value store kept as a JSON file per
// settings file name in the device's data folder (LocalApplicationData).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Offers string, bool and int values only, each kept as text and parsed on read; the plugin
    /// also handles long, double, float, decimal, DateTime and Guid values and offers Remove, Clear
    /// and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private readonly object _sync = new object();

        private static string PathOf(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "Settings", (fileName ?? "settings") + ".json");
        }

        private static Dictionary<string, string> Read(string path)
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private string Get(string key, string fileName)
        {
            lock (_sync)
                return Read(PathOf(fileName)).TryGetValue(key, out var value) ? value : null;
        }

        private bool Set(string key, string value, string fileName)
        {
            lock (_sync)
            {
                var path = PathOf(fileName);
                var values = Read(path);
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Get(key, fileName) ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            return bool.TryParse(Get(key, fileName), out var value) ? value : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
        {
            return int.TryParse(Get(key, fileName), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            return Set(key, value, fileName);
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return Set(key, value.ToString(), fileName);
        }

        public bool AddOrUpdateValue(string key, int value, string fileName = null)
        {
            return Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);
        }
    }
}
