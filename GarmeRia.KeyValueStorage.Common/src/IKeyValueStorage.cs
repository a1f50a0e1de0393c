using System;

namespace GarmeRia.KeyValueStorage.Common
{
    /// <summary>
    /// Settings kept across app starts, by key. A missing key reads as null (or the given default).
    /// </summary>
    public interface IKeyValueStorage
    {
        /// <summary>Removes the value of <paramref name="key"/>.</summary>
        void ClearKey(string key);

        /// <summary>The stored date, or null.</summary>
        DateTime? GetDateTime(string key);

        /// <summary>The stored date, or <paramref name="defaultValue"/>.</summary>
        DateTime? GetDateTime(string key, DateTime? defaultValue);

        /// <summary>The stored number, or null.</summary>
        int? GetInt(string key);

        /// <summary>The stored number, or <paramref name="defaultValue"/>.</summary>
        int? GetInt(string key, int? defaultValue);

        /// <summary>The stored object (kept as JSON), or <paramref name="defaultValue"/>.</summary>
        TObj GetObject<TObj>(string key, TObj defaultValue) where TObj : new();

        /// <summary>The stored text, or null.</summary>
        string GetString(string key);

        /// <summary>The stored text, or <paramref name="defaultValue"/>.</summary>
        string GetString(string key, string defaultValue);

        /// <summary>Stores a date; null removes the key.</summary>
        void PutDateTime(string key, DateTime? value);

        /// <summary>Stores a number; null removes the key.</summary>
        void PutInt(string key, int? value);

        /// <summary>Stores a number; null removes the key.</summary>
        void PutLong(string key, long? value);

        /// <summary>Stores an object as JSON.</summary>
        void PutObject<TObj>(string key, TObj obj) where TObj : new();

        /// <summary>Stores text.</summary>
        void PutString(string key, string value);
    }
}
