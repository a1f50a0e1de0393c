using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.NewtonSoft;
using System;
using System.Threading.Tasks;

namespace GarmeRia.Network.Common.Network
{
    /// <summary>
    /// Looks up the caller's IP address, country and ISP from the external lookup endpoint, or from
    /// the endpoint the caller passes in its place.
    /// </summary>
    public class RequestIpData
    {
        /// <summary>
        /// The external IP lookup service used when no other endpoint is set.
        /// </summary>
        public const string IP_LOOKUP_ENDPOINT = "https://ip.lookup.example";

        private readonly IAuthenticationProvider _authProvider;
        public RequestIpData(IAuthenticationProvider authProvider)
        {
            _authProvider = authProvider ?? throw new ArgumentNullException(nameof(authProvider));
        }
        public async Task<ResponseIpData> DoRequestAsync(IRestService restService, string endPoint = IP_LOOKUP_ENDPOINT)
        {
            var result = await restService.GetWithStringResponseAsync(endPoint, _authProvider);
            ResponseIpData response;
            if (result.IsSuccess())
            {
                response = JsonSerializer.Deserialize<ResponseIpData>(result.Data);

                // This check runs after Deserialize, so empty data may already have failed there
                // before it is reached.
                if (string.IsNullOrEmpty(result.Data))
                    response.NetworkEx = new ArgumentNullException("Data should not have come back null, but it did.");
            }
            else
            {
                response = new ResponseIpData();
            }
            response.HttpCode = result.HttpCode;
            // A transport error from the string call takes priority over the null-data marker set
            // above.
            response.NetworkEx = result.NetworkEx ?? response.NetworkEx;

            return response;
        }
    }

    public class ResponseIpData : ResponseString
    {
        public string IPAddress { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string ISP { get; set; }
    }
}
