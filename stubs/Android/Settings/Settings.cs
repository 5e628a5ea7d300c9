// Stand-in for Plugin.Settings and Plugin.CurrentActivity: settings as a key/value file in the device folder, and the current activity.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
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
        private static readonly object padlock = new object();

        private static string FilePath
        {
            get
            {
                StandIn.Host.EnsureDevice();
                return Path.Combine(StandIn.Host.DeviceDir, "settings.json");
            }
        }

        private static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        private static string Get(string key)
        {
            lock (padlock) return Read().TryGetValue(key, out string value) ? value : null;
        }

        private static bool Set(string key, string value)
        {
            lock (padlock)
            {
                var values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }

        /// <summary>
        /// The fileName argument is ignored here, so every key lands in one shared settings.json;
        /// in the plugin it picks a separate Android preferences file.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key) ?? defaultValue;
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key) is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key) is string v ? bool.Parse(v) : defaultValue;
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString());
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>
            /// Here this is a plain property that only changes when assigned, unlike the plugin,
            /// which tracks the foreground activity through lifecycle callbacks once initialized.
            /// </summary>
            public Android.App.Activity Activity { get; set; }
        }
    }
}
