using System;
using SQLite;

namespace GarmeRia.DataTransfer.Models
{
    /// <summary>
    /// One transfer in the upload queue: where it goes, what it sends and how its last try went.
    /// </summary>
    [Table("data_transfer")]
    public class DataTransferRecord
    {
        /// <summary>Queue id.</summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>A REST path, or grpc://key?… for a request of the gRPC map.</summary>
        public string Path { get; set; }

        /// <summary>The data sent (a JSON body for REST).</summary>
        public string Data { get; set; }

        /// <summary>A file kept for the request, or null.</summary>
        public string FilePath { get; set; }

        /// <summary>State.</summary>
        public DataTransferStatus Status { get; set; }

        /// <summary>Tries so far.</summary>
        public int Attempts { get; set; }

        /// <summary>HTTP code of the last try.</summary>
        public int HttpCode { get; set; }

        /// <summary>The server's answer, or the error of the last try.</summary>
        public string Result { get; set; }

        /// <summary>When it was queued.</summary>
        public DateTime QueuedUtc { get; set; }

        /// <summary>When it was sent.</summary>
        public DateTime? SentUtc { get; set; }
    }
}
