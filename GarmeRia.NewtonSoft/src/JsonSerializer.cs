using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GarmeRia.NewtonSoft
{
    /// <summary>
    /// The app's one entry point to JSON: Newtonsoft.Json with its default settings, except that
    /// properties with a non-public setter are filled too, as the response classes expect.
    /// </summary>
    public static class JsonSerializer
    {
        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new PrivateSetterContractResolver(),
        };

        /// <summary>
        /// Reads an object of type T from JSON text.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        /// <summary>
        /// Reads an object of type T from UTF-8 encoded JSON.
        /// </summary>
        public static T Deserialize<T>(byte[] json)
        {
            return Deserialize<T>(Encoding.UTF8.GetString(json));
        }

        /// <summary>
        /// Writes an object as JSON text.
        /// </summary>
        public static string SerializeToString<T>(T data)
        {
            return JsonConvert.SerializeObject(data, _settings);
        }

        /// <summary>
        /// Writes an object as JSON text; the same as SerializeToString.
        /// </summary>
        public static string SerializeObject(object data)
        {
            return SerializeToString(data);
        }

        /// <summary>
        /// Makes properties writable when they have a setter of any visibility.
        /// </summary>
        class PrivateSetterContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (!property.Writable && member is PropertyInfo info)
                {
                    property.Writable = info.GetSetMethod(true) != null;
                }
                return property;
            }
        }
    }
}
