// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings.Abstractions.ISettings); only the members the app calls.
using System;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Settings kept across app starts, by key, in a named settings file (null: the app's default file).
    /// </summary>
    public interface ISettings
    {
        /// <summary>The stored value, or <paramref name="defaultValue"/> when the key is missing.</summary>
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        /// <summary>The stored value, or <paramref name="defaultValue"/> when the key is missing.</summary>
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);

        /// <summary>The stored value, or <paramref name="defaultValue"/> when the key is missing.</summary>
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);

        /// <summary>The stored value, or <paramref name="defaultValue"/> when the key is missing.</summary>
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        /// <summary>Stores the value under the key; returns true.</summary>
        bool AddOrUpdateValue(string key, string value, string fileName = null);

        /// <summary>Stores the value under the key; returns true.</summary>
        bool AddOrUpdateValue(string key, int value, string fileName = null);

        /// <summary>Stores the value under the key; returns true.</summary>
        bool AddOrUpdateValue(string key, long value, string fileName = null);

        /// <summary>Stores the value under the key; returns true.</summary>
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);

        /// <summary>Removes the key.</summary>
        void Remove(string key, string fileName = null);

        /// <summary>Whether the key is stored.</summary>
        bool Contains(string key, string fileName = null);
    }
}
