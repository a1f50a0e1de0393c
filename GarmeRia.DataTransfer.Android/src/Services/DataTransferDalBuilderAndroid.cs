using GarmeRia.Database.RelationalSqLite;
using GarmeRia.DataTransfer.Models;
using GarmeRia.DataTransfer.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.gRPC.Service;

namespace GarmeRia.DataTransfer.Android.Services
{
    /// <summary>
    /// The upload queue of the phone: a SQLite table in the app folder (DataTransfer.db), shared by
    /// everything the app queues and the upload services that send it. The app's container makes
    /// one; the upload services reach it through <see cref="Current"/>.
    /// </summary>
    public class DataTransferDalBuilderAndroid : IDataTransferDalBuilder
    {
        private const string DatabaseName = "DataTransfer.db";

        private readonly IFileSystemMobile _fileSystem;
        private readonly IRestService _restService;
        private readonly GrpcService _grpcService;
        private readonly INetworkSettings _networkSettings;
        private IDataTransferDal _dal;

        /// <summary>The builder the app made last, or null before the app has made one.</summary>
        public static DataTransferDalBuilderAndroid Current { get; private set; }

        /// <summary>A builder over the app folder and the app's network services.</summary>
        public DataTransferDalBuilderAndroid(IFileSystemMobile fileSystem, IRestService restService, GrpcService grpcService,
            INetworkSettings networkSettings)
        {
            _fileSystem = fileSystem;
            _restService = restService;
            _grpcService = grpcService;
            _networkSettings = networkSettings;
            Current = this;
        }

        /// <inheritdoc/>
        public IDataTransferDal Build()
        {
            lock (this)
            {
                if (_dal == null)
                {
                    var database = new DatabaseFactoryMobileSqLiteAsync().Build(_fileSystem.GetAppDirectory(), DatabaseName);
                    _dal = new DataTransferDal(database.GetTable<DataTransferRecord>());
                }

                return _dal;
            }
        }

        /// <inheritdoc/>
        public DataTransferUploader BuildUploader(IGrpcMap grpcMap)
        {
            return new DataTransferUploader(Build(), grpcMap, _restService, _grpcService, _networkSettings, _fileSystem);
        }
    }
}
