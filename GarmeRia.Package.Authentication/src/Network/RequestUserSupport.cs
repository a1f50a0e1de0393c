/*
 * Describes a POST request to the user contact-us path, answered with a generic response, with the
 * nested Data class as its payload. Four fields take spaced JSON names through JsonProperty, while
 * Email and MobileNumber keep their property names.
 */
using System;
using Newtonsoft.Json;

namespace GarmeRia.Package.Authentication.Network
{
    public class RequestUserSupport : GarmeRia.Network.Common.Models.Request<GarmeRia.Network.Common.Models.ResponseGeneric>
    {
        public static readonly GarmeRia.Network.Common.Models.RequestType TYPE = GarmeRia.Network.Common.Models.RequestType.POST;

        public static readonly string PATH = "api/users/contactus";
        
        public RequestUserSupport() : base(TYPE, PATH)
        {
        }
        
        public class Data
        {
            public string Email { get; set; }
            public string MobileNumber { get; set; }

            [JsonProperty("Last Survey")]
            public string Survey { get; set; }
            
            /// <summary>
            /// Nullable, so a report with no known survey date can leave it unset.
            /// </summary>
            [JsonProperty("Last Survey Date")]
            public DateTime? SurveyDate { get; set; }
            
            [JsonProperty("Survey Issue")]
            public string SurveyIssue { get; set; }
            
            [JsonProperty("Additional Comments")]
            public string AdditionalData { get; set; }
            
            /// <summary>
            /// Embeds a whole UserInfo as debug info, including its demographics map when it is
            /// set.
            /// </summary>
            [JsonProperty("Debug Info")]
            public UserInfo DebugInfo { get; set; }
        }
    }
}
