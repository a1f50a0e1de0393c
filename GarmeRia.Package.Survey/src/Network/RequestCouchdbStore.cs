using Grpc.Core;
using QuaviVio.MobileWeb.gRPCService;
using Google.Protobuf;
using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Model;
using GarmeRia.Network.gRPC.Service;
using GarmeRia.Package.Survey.Extensions;
using static QuaviVio.MobileWeb.gRPCService.CouchDb;

namespace GarmeRia.Package.Survey.Network
{
    public class RequestCouchdbStore : GrpcTransfer<ResponseCouchdb>
    {
        public const string GRPC_MAP_KEY = "couch";

        public const RequestType TYPE = RequestType.NetUpload;

        public override string Path => $"grpc://{GRPC_MAP_KEY}?{CouchDatabaseName}";

        public string Data { get; set; }

        public string CouchDatabaseName { get; set; }

        public RequestCouchdbStore() : base(TYPE, GRPC_MAP_KEY)
        {
        }

        /// <summary>
        /// Both values must be set before Path or GetGrpcMessage is used, since each reads them
        /// directly.
        /// </summary>
        public RequestCouchdbStore(string data, string couchDatabaseName) :
        this()
        {
            Data = data;
            CouchDatabaseName = couchDatabaseName;
        }

        public override IMessage GetGrpcMessage()
        {
            // Data must be JSON text that ProtoExtensions.ConvertJsonStringToStruct can convert;
            // the converted document travels in CouchDocument next to the target database name.
            return new AnyCouchDocument
            {
                Database = CouchDatabaseName,
                CouchDocument = ProtoExtensions.ConvertJsonStringToStruct(Data)
            };
        }

        public override string StoreGrpcMessage(IFileSystemMobile fileSystem)
        {
            // Returns null and writes nothing to fileSystem.
            return null;
        }

        public override string GetStoreData()
        {
            return Data;
        }

        public override Task<IMessage> LoadStoredGrpcMessageAsync(string uriPath, string data, string filePath, IFileSystemMobile fileSystem)
        {
            //convert back
            //grpc://couch?<couchDatabaseName>
            var match = uriPath?.Remove(0, "grpc://".Length)?.Split('?');
            CouchDatabaseName = match[1];
            Data = data;
            return Task.FromResult(GetGrpcMessage());
        }

        public async override Task<IResponse> DoStoredGrpcRequest(string token, string uriPath, string data, string filePath, IFileSystemMobile fileSystm, GrpcService service, CancellationToken? cancellationToken = null)
        {
            ResponseCouchdb responseself = null;
            var client = service.GetCouchDbClient("https://grpc.example");
            var metadata = GrpcService.GetMetadata(token);
            var callOptions = GrpcService.SetCallOptions<ResponseCouchdb>(this, cancellationToken, metadata);
            try
            {
                var message = await LoadStoredGrpcMessageAsync(uriPath, data, filePath, fileSystm);
                if (message is AnyCouchDocument request)
                {
                    var reply = await client.SaveAsync(request, callOptions);
                    // A reply that is missing or has an empty Id is reported as DataLoss rather
                    // than OK.
                    if (reply == null || string.IsNullOrEmpty(reply?.Id))
                    {
                        responseself = GrpcService.ProcessResult<ResponseCouchdb>(StatusCode.DataLoss, reply.ToString());
                    }
                    else
                    {
                        responseself = GrpcService.ProcessResult<ResponseCouchdb>(StatusCode.OK, reply.ToString());
                    }
                }
                else
                {
                    throw new ArgumentException($"Data type is wrong {data.GetType()}. should be {typeof(AnyCouchDocument)} type ");
                }
            }
            catch (RpcException ex)
            {
                // gRPC failures keep the server's status code and detail text in the result.
                Log.Error("RpcException Exception during RequestCouchdbStore.DoStoredGrpcRequest", ex);
                var code = ex.StatusCode;
                var errorMessage = ex.Status.Detail;
                responseself = GrpcService.ProcessResult<ResponseCouchdb>(code, errorMessage);
            }
            catch (Exception ex)
            {
                Log.Error("Exception during RequestCouchdbStore.DoStoredGrpcRequest", ex);
                // Any other failure, including the ArgumentException thrown above for a message of
                // the wrong type, is reported as Cancelled with the exception message.
                responseself = GrpcService.ProcessResult<ResponseCouchdb>(StatusCode.Cancelled, ex.Message);
            }

            // Callers therefore receive a ResponseCouchdb only on success and null otherwise.
            if (!responseself.IsSuccess()) responseself = null;
            return responseself;
        }

    }
}
