using System;

namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// What every reply carries besides its body: the HTTP status (or the code a gRPC status maps
    /// to), the exception when no reply came, and whether it came over gRPC.
    /// </summary>
    public interface IResponse
    {
        /// <summary>
        /// The HTTP status, or the one a gRPC status maps to; below zero when none.
        /// </summary>
        int HttpCode { get; set; }

        /// <summary>
        /// Why no reply came, or null.
        /// </summary>
        Exception NetworkEx { get; set; }

        /// <summary>
        /// True when the reply came over gRPC.
        /// </summary>
        bool IsGrpc { get; set; }
    }
}
