using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Core;
using GarmeRia.DataTransfer.Models;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Service;
using GarmeRia.NewtonSoft;

namespace GarmeRia.DataTransfer.Services
{
    /// <summary>
    /// Queues transfers and sends the queue: grpc://key paths through the request the gRPC map
    /// gives for the key, other paths as a JSON POST to the REST endpoint (answered with a
    /// code, message and metadata). A record the server
    /// accepts is marked sent with its answer; a failed one stays queued with its error.
    /// </summary>
    public class DataTransferUploader
    {
        private const string GrpcScheme = "grpc://";

        private readonly IDataTransferDal _dal;
        private readonly IGrpcMap _grpcMap;
        private readonly IRestService _restService;
        private readonly GrpcService _grpcService;
        private readonly INetworkSettings _networkSettings;
        private readonly IFileSystemMobile _fileSystem;

        /// <summary>An uploader of the queue.</summary>
        public DataTransferUploader(IDataTransferDal dal, IGrpcMap grpcMap, IRestService restService, GrpcService grpcService,
            INetworkSettings networkSettings, IFileSystemMobile fileSystem)
        {
            _dal = dal;
            _grpcMap = grpcMap;
            _restService = restService;
            _grpcService = grpcService;
            _networkSettings = networkSettings;
            _fileSystem = fileSystem;
        }

        /// <summary>Queues a gRPC request (kept by its path, data and file); the record id.</summary>
        public Task<int> QueueAsync(IGrpcTransfer transfer)
        {
            return QueueAsync(transfer.Path, transfer.GetStoreData(), transfer.StoreGrpcMessage(_fileSystem));
        }

        /// <summary>Queues data for a path; the record id.</summary>
        public Task<int> QueueAsync(string path, string data, string filePath = null)
        {
            return _dal.AddAsync(new DataTransferRecord
            {
                Path = path,
                Data = data,
                FilePath = filePath,
                Status = DataTransferStatus.Queued,
                QueuedUtc = DateTime.UtcNow,
            });
        }

        /// <summary>Sends the queued records in order until cancelled; how many were sent.</summary>
        public async Task<int> UploadAsync(CancellationToken cancellationToken = default)
        {
            var sent = 0;
            foreach (var record in await _dal.GetQueuedAsync())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (await SendAsync(record, cancellationToken))
                {
                    sent++;
                }
            }

            return sent;
        }

        private async Task<bool> SendAsync(DataTransferRecord record, CancellationToken cancellationToken)
        {
            record.Attempts++;
            IResponse response = null;
            try
            {
                if (record.Path.StartsWith(GrpcScheme, StringComparison.OrdinalIgnoreCase))
                {
                    var key = record.Path.Substring(GrpcScheme.Length).Split('?', '/')[0];
                    var transfer = _grpcMap.GetGrpcTransfer(key);
                    response = await transfer.DoStoredGrpcRequest(_networkSettings.Token, record.Path, record.Data, record.FilePath,
                        _fileSystem, _grpcService, cancellationToken);
                }
                else
                {
                    var uri = new Request<ResponseGeneric>(RequestType.Post, record.Path).GetUri(_networkSettings.ApiEndpoint);
                    response = await _restService.PostStringAsync<ResponseGeneric>(uri, record.Data, "application/json",
                        _networkSettings.AuthProvider, cancellationToken: cancellationToken);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"DataTransfer: sending {record.Path} failed", ex);
                record.Result = ex.Message;
            }

            var success = response != null && response.IsSuccess();
            record.HttpCode = response?.HttpCode ?? Response.NO_HTTP_STATUS;
            if (response != null)
            {
                record.Result = response.NetworkEx?.Message ?? JsonSerializer.SerializeToString(response);
            }

            if (success)
            {
                record.Status = DataTransferStatus.Sent;
                record.SentUtc = DateTime.UtcNow;
            }

            await _dal.UpdateAsync(record);
            return success;
        }
    }
}
