/*
 * Stores settings as rows of a key-value table, one text value per key. Numbers are written as
 * invariant-culture text, dates in the round-trip "o" format and objects as JSON, and each getter
 * parses its text back the same way. Writing replaces any row with the same key, while writing a
 * null number or date deletes the row, so a later read gives null or the default.
 */
using System;
using System.Globalization;

using GarmeRia.Database.Relational;
using GarmeRia.KeyValueStorage.Common;

using Newtonsoft.Json;

namespace GarmeRia.Database.RelationalSqLite
{
    /// <summary>
    /// Key-value settings kept in a <see cref="KeyValueSql"/> table; every value is stored as
    /// invariant text (objects as JSON).
    /// </summary>
    public class KeyValueStorageSql : IKeyValueStorage
    {
        private readonly IRelationalDatabaseTable<KeyValueSql> _table;

        /// <summary>Keeps the settings in <paramref name="table"/>.</summary>
        public KeyValueStorageSql(IRelationalDatabaseTable<KeyValueSql> table)
        {
            // A null table is rejected here, so no other member needs to check it.
            _table = table ?? throw new ArgumentNullException(nameof(table));
        }

        /// <inheritdoc/>
        public void ClearKey(string key)
        {
            // Delete finds the row by primary key alone, so a record holding only the key is
            // enough; a missing key deletes nothing.
            _table.Delete(new KeyValueSql { Key = key });
        }

        /// <inheritdoc/>
        public DateTime? GetDateTime(string key)
        {
            var value = GetString(key);
            if (value == null)
            {
                return null;
            }
            // RoundtripKind keeps the kind that "o" wrote: text ending in "Z" reads back as a UTC
            // value.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <inheritdoc/>
        public DateTime? GetDateTime(string key, DateTime? defaultValue)
        {
            // The default is used only when the key is missing; stored text that does not parse
            // throws instead.
            return GetDateTime(key) ?? defaultValue;
        }

        /// <inheritdoc/>
        public int? GetInt(string key)
        {
            var value = GetString(key);
            // Stored text such as "42" gives 42; non-numeric text makes int.Parse throw rather
            // than return null.
            return value == null ? null : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc/>
        public int? GetInt(string key, int? defaultValue)
        {
            return GetInt(key) ?? defaultValue;
        }

        /// <summary>The stored number, or null.</summary>
        public long? GetLong(string key)
        {
            var value = GetString(key);
            // Numbers written by PutInt read back here too, since both are plain invariant digits.
            return value == null ? null : long.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The stored number, or <paramref name="defaultValue"/>.</summary>
        public long? GetLong(string key, long? defaultValue)
        {
            return GetLong(key) ?? defaultValue;
        }

        /// <inheritdoc/>
        public TObj GetObject<TObj>(string key, TObj defaultValue) where TObj : new()
        {
            var value = GetString(key);
            // An empty string gives the default just as a missing key does; otherwise the text is
            // read as JSON.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return JsonConvert.DeserializeObject<TObj>(value);
        }

        /// <inheritdoc/>
        public string GetString(string key)
        {
            // Find gives null for a missing key, which the null-conditional turns into a null
            // result.
            return _table.Get(key)?.Value;
        }

        /// <inheritdoc/>
        public string GetString(string key, string defaultValue)
        {
            var record = _table.Get(key);
            // Unlike GetObject, a stored empty string is returned as it is; the default is used
            // only when no row exists.
            return record == null ? defaultValue : record.Value;
        }

        /// <inheritdoc/>
        public void PutDateTime(string key, DateTime? value)
        {
            // The "o" format keeps the full precision and the kind, which GetDateTime reads back
            // with RoundtripKind.
            PutNullable(key, value?.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public void PutInt(string key, int? value)
        {
            PutNullable(key, value?.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public void PutLong(string key, long? value)
        {
            PutNullable(key, value?.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public void PutObject<TObj>(string key, TObj obj) where TObj : new()
        {
            PutString(key, JsonConvert.SerializeObject(obj));
        }

        /// <inheritdoc/>
        public void PutString(string key, string value)
        {
            // Passing true makes this an insert-or-replace, so writing an existing key overwrites
            // it instead of failing on the primary key.
            _table.Insert(new KeyValueSql { Key = key, Value = value }, true);
        }

        private void PutNullable(string key, string value)
        {
            // A null value removes the key, so reads of it fall back to null or the default.
            if (value == null)
            {
                ClearKey(key);
                return;
            }
            PutString(key, value);
        }
    }
}
