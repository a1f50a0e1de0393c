/*
 * Implements IKeyValueStorage on top of the platform settings store that CrossSettings.Current
 * returns, reading that property again on every access. Typed getters return null for a missing
 * key, and each overload with a default adds its fallback on top of that. Put methods given a null
 * value remove the key. Objects are stored as JSON text through PutString and read back through
 * GetString.
 */
using System;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.NewtonSoft;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GarmeRia.KeyValueStorage.XamPluginsSettings
{
    public class KeyValueStorageXamPluginSettings : IKeyValueStorage
    {
        private ISettings _appSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }


        public void ClearKey(string key)
        {
            _appSettings.AddOrUpdateValue(key, null, null);
            _appSettings.Remove(key);
        }

        public DateTime? GetDateTime(string key)
        {
            // The Contains check tells a missing key apart from a stored default(DateTime), so
            // only a truly absent key yields null.
            if (_appSettings.Contains(key))
            {
                return _appSettings.GetValueOrDefault(key, default(DateTime));
            }

            return null;
        }

        public DateTime? GetDateTime(string key, DateTime? defaultValue)
        {
            DateTime? obj = GetDateTime(key);
            if (!obj.HasValue)
            {
                obj = defaultValue;
            }
            return obj;
        }

        public int? GetInt(string key)
        {
            // int.MinValue serves as the "absent" marker, so a stored int.MinValue also reads back
            // as null.
            int exist = _appSettings.GetValueOrDefault(key, int.MinValue);
            if (exist == int.MinValue)
            {
                return null;
            }
            return exist;
        }

        public int? GetInt(string key, int? defaultValue)
        {
            int? obj = GetInt(key);
            // defaultValue is used only when GetInt yields null.
            if (obj != null)
            {
                return obj;
            }
            return defaultValue;
        }

        public TObj GetObject<TObj>(string key, TObj defaultValue)
            where TObj: new()
        {
            string exist = GetString(key);
            // A missing or empty stored string returns defaultValue, and any other text is passed
            // to the deserializer.
            if (!string.IsNullOrEmpty(exist))
            {
                return JsonSerializer.Deserialize<TObj>(exist);
            }
            return defaultValue;
        }

        public string GetString(string key)
        {
            // Returns null for a missing key, which GetObject relies on to choose its default.
            return _appSettings.GetValueOrDefault(key, default(string));
        }

        public string GetString(string key, string defaultValue)
        {
            return _appSettings.GetValueOrDefault(key, defaultValue);
        }

        public void PutDateTime(string key, DateTime? value)
        {
            // A null value removes the key, so GetDateTime then returns null rather than a stale
            // value.
            if (!value.HasValue)
            {
                _appSettings.Remove(key);
                return;
            }
            _appSettings.AddOrUpdateValue(key, value.Value);

        }

        public void PutInt(string key, int? value)
        {

            if (!value.HasValue)
            {
                _appSettings.Remove(key);
                return;
            }
            _appSettings.AddOrUpdateValue(key, value.Value);
        }

        public void PutLong(string key, long? value)
        {
            if (!value.HasValue)
            {
                _appSettings.Remove(key);
                return;
            }
            _appSettings.AddOrUpdateValue(key, value.Value);
        }

        public void PutObject<TObj>(string key, TObj obj)
            where TObj: new()
        {
            string content = JsonSerializer.SerializeToString(obj);
            // When serialization yields null, any value already stored under the key is left in
            // place.
            if(content != null)
            PutString(key, content);
        }

        public void PutString(string key, string value)
        {
            // Unlike the other Put methods, this one does not turn null into a Remove, and passes
            // it to the store as is.
            _appSettings.AddOrUpdateValue(key, value);
        }
    }
}
