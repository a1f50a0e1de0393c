using System;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.AuthenticationEmail.Models;
using Newtonsoft.Json;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// The profile, with the setup steps the server still asks of the interviewer.
    /// </summary>
    public class ResponseGetEnumeratorInfo : EnumeratorInfo, IResponse
    {
        /// <summary>
        /// The password must be set anew.
        /// </summary>
        public bool NeedPWReset { get; set; }

        /// <summary>
        /// The profile questionnaire must be filled in.
        /// </summary>
        public bool NeedGatherInfo { get; set; }

        /// <summary>
        /// The NDA must be signed.
        /// </summary>
        public bool NeedsNda { get; set; }

        [JsonIgnore]
        public int HttpCode { get; set; }

        [JsonIgnore]
        public Exception NetworkEx { get; set; }

        [JsonIgnore]
        public bool IsGrpc { get; set; }
    }
}
