using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;

namespace GarmeRia.Package.Survey.Extensions
{
    /// <summary>
    /// Conversions between JSON text and protobuf well-known types.
    /// </summary>
    public static class ProtoExtensions
    {
        /// <summary>
        /// Parses a JSON object into a protobuf Struct.
        /// </summary>
        public static Struct ConvertJsonStringToStruct(string json)
        {
            return JsonParser.Default.Parse<Struct>(json);
        }
    }
}
