using System.Net.Http;

namespace GarmeRia.Network.gRPC.Service
{
    /// <summary>
    /// Gives the HTTP handler the gRPC channels send through. It speaks HTTP/2, over TLS for
    /// https addresses and without TLS (h2c) for http ones.
    /// </summary>
    public class GrpcMessageHandlerXamarin
    {
        /// <summary>
        /// A new handler for one or more channels.
        /// </summary>
        public HttpMessageHandler GetGrpcMessageHandler()
        {
            return new SocketsHttpHandler
            {
                EnableMultipleHttp2Connections = true,
            };
        }
    }
}
