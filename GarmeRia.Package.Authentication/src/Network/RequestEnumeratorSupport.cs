/*
 * Describes a POST request to the enumerator contact-us path, answered with a generic response,
 * with the nested Data class as its payload. The constructor sets only the type and path and adds
 * no parameters. When serialised by Newtonsoft.Json, three fields take spaced names from their
 * JsonProperty attributes, and the others keep their property names.
 */
using Newtonsoft.Json;

namespace GarmeRia.Package.Authentication.Network
{
    public class RequestEnumeratorSupport : GarmeRia.Network.Common.Models.Request<GarmeRia.Network.Common.Models.ResponseGeneric>
    {
        public static readonly GarmeRia.Network.Common.Models.RequestType TYPE =
            GarmeRia.Network.Common.Models.RequestType.POST;

        public static readonly string PATH = "api/enumerator/contactus";

        public RequestEnumeratorSupport() : base(TYPE, PATH)
        {

        }

        public class Data
        {
            public string Email { get; set; }

            [JsonProperty("Additional Comments")]
            public string AdditionalComments { get; set; }
            
            [JsonProperty("Debug Info")]
            public object Info { get; set; }
            
            [JsonProperty("Debug Logs")]
            public string Logs { get; set; }

            /// <summary>
            /// Nullable, so a report that is not tied to a poll can leave it unset.
            /// </summary>
            public long? PollId { get; set; }

            public string UserPollStateId { get; set; }

            public string FilePath { get; set; }

            /// <summary>
            /// The enumerator sending the request, 0 when not known.
            /// </summary>
            public long EnumeratorId { get; set; }

            /// <summary>
            /// The upload addresses of the attached files (or a failure mark per file).
            /// </summary>
            public System.Collections.Generic.List<string> Files { get; set; }
        }
    }
}
