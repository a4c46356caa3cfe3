// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which is not served: the members
// 085's Settings calls, keeping values in memory for the process instead of the phone's preferences.
using System;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// In this stub, Current keeps all values in one process-wide dictionary under a lock and
    /// ignores fileName, so every file name shares the same keys. The plugin instead keeps them in
    /// the platform's preferences.
    /// </summary>
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new MemorySettings();

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            T get<T>(string key, T defaultValue) { lock (values) return values.TryGetValue(key, out var v) ? (T)v : defaultValue; }
            bool set(string key, object value) { lock (values) values[key] = value; return true; }

            public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => get(key, defaultValue);
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => get(key, defaultValue);
            public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => get(key, defaultValue);
            public bool AddOrUpdateValue(string key, bool value, string fileName = null) => set(key, value);
            public bool AddOrUpdateValue(string key, string value, string fileName = null) => set(key, value);
            public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => set(key, value);
            public bool Contains(string key, string fileName = null) { lock (values) return values.ContainsKey(key); }
        }
    }
}
