namespace GarmeRia.DataTransfer.Models
{
    /// <summary>
    /// Gives the app's gRPC request for a key of a queued grpc:// path, so the queue can send it.
    /// </summary>
    public interface IGrpcMap
    {
        /// <summary>A new request for the key.</summary>
        IGrpcTransfer GetGrpcTransfer(string key);
    }
}
