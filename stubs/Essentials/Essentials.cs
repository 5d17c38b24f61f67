// Stand-in for Xamarin.Essentials (DeviceDisplay, SecureStorage, Launcher): display info comes
// from the device host, secure storage is a file in the device's data folder, and URIs are
// handed to the device host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        /// <summary>
        /// Orientation is derived from the sizes here: width above height gives Landscape, anything
        /// else, a square too, Portrait, so Unknown never appears; Xamarin.Essentials reports the
        /// platform's orientation.
        /// </summary>
        public DisplayOrientation Orientation => Width > Height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo =>
            new DisplayInfo(DeviceHook.DisplayWidth, DeviceHook.DisplayHeight, DeviceHook.DisplayDensity);

        public static bool KeepScreenOn { get; set; }
    }

    public static class SecureStorage
    {
        private static readonly object Sync = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create), "SecureStorage", "securestorage.json");

        private static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        private static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (Sync)
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Sync)
            {
                var values = Read();
                // A null value is stored here; Xamarin.Essentials throws ArgumentNullException for
                // it.
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (Sync)
                Write(new Dictionary<string, string>());
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            DeviceHook.OpenUri?.Invoke(uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
    }
}
