using System;

namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// What every reply carries besides its body: the HTTP status (or the code a gRPC status maps
    /// to), the exception when no reply came, and whether it came over gRPC.
    /// </summary>
    public interface IResponse
    {
        int HttpCode { get; set; }

        Exception NetworkEx { get; set; }

        bool IsGrpc { get; set; }
    }
}
