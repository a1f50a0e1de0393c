using System;
using System.Threading.Tasks;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.Package.Survey.Storage
{
    /// <summary>
    /// The survey package's SQLite database (Survey.db in the app directory): the poll list, the
    /// progress of each interview and the upload queue.
    /// </summary>
    public class SurveyDatabase
    {
        private const string DB_NAME = "Survey.db";

        private readonly IFileSystemMobile _fileSystem;
        private readonly object _lock = new object();
        private IDatabaseRelational _database;

        /// <summary>
        /// Creates the database over the device's file system.
        /// </summary>
        public SurveyDatabase(IFileSystemMobile fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        /// <summary>
        /// The open database, built on first use.
        /// </summary>
        public IDatabaseRelational Database
        {
            get
            {
                lock (_lock)
                {
                    if (_database == null)
                    {
                        _database = new DatabaseFactoryMobileSqLiteAsync()
                            .GetRelationalBuilder()
                            .Build(_fileSystem.GetAppDirectory(), DB_NAME);
                    }
                    return _database;
                }
            }
        }

        /// <summary>
        /// Creates the tables that are missing.
        /// </summary>
        public async Task CreateTablesAsync()
        {
            await Database.CreateTableAsync<PollRecord>();
            await Database.CreateTableAsync<PollProgressRecord>();
            await Database.CreateTableAsync<TransferRecord>();
        }

        /// <summary>
        /// The poll list.
        /// </summary>
        public IRelationalDatabaseTable<PollRecord> Polls => Database.GetTable<PollRecord>();

        /// <summary>
        /// The progress of each interview.
        /// </summary>
        public IRelationalDatabaseTable<PollProgressRecord> Progress => Database.GetTable<PollProgressRecord>();

        /// <summary>
        /// The upload queue.
        /// </summary>
        public IRelationalDatabaseTable<TransferRecord> Transfers => Database.GetTable<TransferRecord>();
    }
}
