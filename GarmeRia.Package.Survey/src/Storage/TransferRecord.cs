using System;
using SQLite;

namespace GarmeRia.Package.Survey.Storage
{
    /// <summary>
    /// One queued upload: what it sends (a stored request path and its data) for which interview.
    /// It stays in the table until its upload succeeds.
    /// </summary>
    [Table("transfer")]
    public class TransferRecord
    {
        /// <summary>Record id.</summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>The interview the upload belongs to.</summary>
        [Indexed]
        public string UserPollStateId { get; set; }

        /// <summary>The stored request path, e.g. grpc://couch?app-userpollstate.</summary>
        public string Path { get; set; }

        /// <summary>The data to send.</summary>
        public string Data { get; set; }

        /// <summary>A file sent with the data, or null.</summary>
        public string FilePath { get; set; }

        /// <summary>Whether an upload of the record is running now.</summary>
        public bool InProgress { get; set; }

        /// <summary>The code of the last failed attempt, 0 before any.</summary>
        public int LastHttpCode { get; set; }

        /// <summary>When the record was queued.</summary>
        public DateTime CreatedUtc { get; set; }
    }
}
