/*
 * Defines a Get request for the server's UTC time, used by GetTimeVarianceAsync. Its relative path
 * is appended after any path already on the endpoint.
 */
using GarmeRia.Network.Common.Models;
using System;

namespace GarmeRia.Network.Common.Network
{
    public class RequestServerTime : Request<ResponseServerTime>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "api/config/utcdate";
        public RequestServerTime() : base(TYPE, PATH)
        {
        }
    }

    public class ResponseServerTime : Response
    {
        public DateTime Date { get; set; }
    }
}
