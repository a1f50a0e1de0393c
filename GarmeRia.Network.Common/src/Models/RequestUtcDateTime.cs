/*
 * Defines a Get request for the server's UTC date. Its path begins with '/', so Path.Combine in
 * GetUri drops any path already on the endpoint.
 */
using System;

namespace GarmeRia.Network.Common.Models
{
    public class RequestUtcDateTime : Request<ResponseUtcDateTime>
    {
        public const GarmeRia.Network.Common.Models.RequestType TYPE = GarmeRia.Network.Common.Models.RequestType.Get;
        public const string PATH = "/api/config/utcdate";
        public RequestUtcDateTime() : base(RequestType.Get, PATH)
        {
        }
    }

    public class ResponseUtcDateTime : Response
    {
        public DateTime Date { get; set; }
    }
}
