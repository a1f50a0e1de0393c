using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.DataTransfer.Models;
using GarmeRia.Network.gRPC.Service;

namespace GarmeRia.Network.gRPC.Model
{
    /// <summary>
    /// A gRPC request that can be stored and sent later: it gives what to keep (a file and a data
    /// string, under its grpc:// Path), rebuilds its message from them, and sends the stored
    /// request itself.
    /// </summary>
    public abstract class GrpcTransfer<TResult> : Request<TResult>, IGrpcTransfer where TResult : IResponse, new()
    {
        protected GrpcTransfer(RequestType type, string path, int timeoutMilliseconds = 0)
            : base(type, path, timeoutMilliseconds)
        {
        }

        /// <summary>
        /// Keeps what the message needs beyond GetStoreData and returns the file path to store,
        /// or null when there is none.
        /// </summary>
        public abstract string StoreGrpcMessage(IFileSystemMobile fileSystem);

        /// <summary>
        /// The data string stored with the request.
        /// </summary>
        public abstract string GetStoreData();

        /// <summary>
        /// Rebuilds the gRPC message from the stored path, data and file.
        /// </summary>
        public abstract Task<IMessage> LoadStoredGrpcMessageAsync(string uriPath, string data, string filePath, IFileSystemMobile fileSystem);

        /// <summary>
        /// Sends the stored request through the service and returns its response.
        /// </summary>
        public abstract Task<IResponse> DoStoredGrpcRequest(string token, string uriPath, string data, string filePath,
            IFileSystemMobile fileSystm, GrpcService service, CancellationToken? cancellationToken = null);
    }
}
