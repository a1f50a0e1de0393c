using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.gRPC.Service;

namespace GarmeRia.DataTransfer.Models
{
    /// <summary>
    /// A gRPC request the data-transfer queue can keep and send later (see GrpcTransfer). It is
    /// built in GarmeRia.Network.gRPC.Service because it sends through GrpcService, which
    /// GarmeRia.DataTransfer uses.
    /// </summary>
    public interface IGrpcTransfer
    {
        /// <summary>The grpc:// path the request is kept under; its host names the map key.</summary>
        string Path { get; }

        /// <summary>Keeps what the message needs beyond the data string; the file path, or null.</summary>
        string StoreGrpcMessage(IFileSystemMobile fileSystem);

        /// <summary>The data string kept with the request.</summary>
        string GetStoreData();

        /// <summary>Rebuilds the message from what was kept.</summary>
        Task<IMessage> LoadStoredGrpcMessageAsync(string uriPath, string data, string filePath, IFileSystemMobile fileSystem);

        /// <summary>Sends what was kept; the response, or null when it failed.</summary>
        Task<IResponse> DoStoredGrpcRequest(string token, string uriPath, string data, string filePath,
            IFileSystemMobile fileSystm, GrpcService service, CancellationToken? cancellationToken = null);
    }
}
