using GarmeRia.DataTransfer.Models;

namespace GarmeRia.DataTransfer.Services
{
    /// <summary>
    /// Builds the platform's upload queue and the uploader that sends it.
    /// </summary>
    public interface IDataTransferDalBuilder
    {
        /// <summary>The stored queue.</summary>
        IDataTransferDal Build();

        /// <summary>An uploader of the queue that sends grpc:// records through the map.</summary>
        DataTransferUploader BuildUploader(IGrpcMap grpcMap);
    }
}
