/*
 * Keeps a separate SQLite database file for recovery records, with its own key/value table that
 * stores the schema version. The connection and the key/value table are static and built lazily
 * under double-checked locks. All instances share them, and the first instance to reach Database
 * decides the file location. The file system is resolved from the container on first use.
 * CreateDatabaseAsync sets up a fresh install and UpdateDatabaseAsync brings an older one to
 * version 1; the key/value methods forward to the shared table.
 */
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.FileSystem.Common;
using GarmeRia.InversionOfControl.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CATI.Core.Storage
{
    public class RecoveryDatabase : GarmeRia.KeyValueStorage.Common.IKeyValueStorage
    {
        private const string DB_NAME = "Recovery.db";

        // Keys for Key/Value table
        private const string VERSION_KEY = "dbVersion";

        // Locks for singleton generation
        private static readonly object _databaseLock = new object();
        private static readonly object _keyValueTableLock = new object();

        // Pattern standards
        private readonly IInversionOfControl _ioc;

        // Database Versions 
        public const int CURRENT_VERSION = 1;

        #region Constructors
        public RecoveryDatabase(IInversionOfControl ioc)
        {
            // Unlike AppDatabase, the container is kept as given rather than wrapped, and no
            // constructor takes a file system directly.
            _ioc = ioc ?? throw new ArgumentNullException("ioc");
        }

        #endregion

        #region Singletons
        private IFileSystemMobile _fileSystemSingleton;
        /// <summary>
        /// Static to this class, so it is separate from AppDatabase's connection but shared by
        /// every RecoveryDatabase instance.
        /// </summary>
        private static IDatabaseRelational _databaseSingleton;
        private static KeyValueStorageSql _keyValueTableSingleton;
        #endregion

        #region Database Setup

        /// <summary>
        /// With no stored version, it creates the recovery table and stores version 1, so
        /// UpdateDatabaseAsync then has nothing to do.
        /// </summary>
        public async Task CreateDatabaseAsync()
        {
            var database = Database;

            if (!GetInt(VERSION_KEY).HasValue)
            {
                await database.CreateTableAsync<RecoveryUserPollState>();
                PutInt(VERSION_KEY, CURRENT_VERSION);
            }
        }

        /// <summary>
        /// A missing version reads as 0 and creates the table. Unlike AppDatabase, there is no
        /// backup and no catch, so an exception here reaches the caller and the version is left
        /// unchanged.
        /// </summary>
        public async Task UpdateDatabaseAsync()
        {
            var version = GetInt(VERSION_KEY).GetValueOrDefault();
            if (version < 1)
            {
                await Database.CreateTableAsync<RecoveryUserPollState>();
                PutInt(VERSION_KEY, 1);
            }
        }

        /// <summary>
        /// Each call returns a new wrapper over the shared connection.
        /// </summary>
        public RecoveryTableUserPollState GetRecoveryTableUserPollState()
        {
            return new RecoveryTableUserPollState(Database.GetTable<RecoveryUserPollState>(false));
        }

        #endregion

        #region File to Disk Storage Related
        public IFileSystemMobile FileSystem
        {
            get
            {
                if (_fileSystemSingleton == null)
                {
                    // Resolved from the container once per instance and then cached.
                    _fileSystemSingleton = _ioc.Get<IFileSystemMobile>();
                }

                return _fileSystemSingleton;
            }
        }
        #endregion

        #region SQLite Database Related

        // SINGLETON PATTERN 
        private IDatabaseRelational Database
        {
            get
            {
                if (_databaseSingleton == null)
                {
                    // The factory is created by any caller that sees null before the lock, but
                    // only the thread that still finds null inside the lock uses it.
                    IDatabaseRelationalFactory factory = new DatabaseFactoryMobileSqLiteAsync();
                    lock (_databaseLock)
                    {
                        if (_databaseSingleton == null)
                        {
                            _databaseSingleton = factory
                                                 .GetRelationalBuilder()
                                                 .Build(FileSystem.GetAppDirectory(), DB_NAME);
                            // Creating the key/value table together with the connection lets
                            // GetInt read the version before any setup method has run.
                            _databaseSingleton.CreateTable<KeyValueSql>();
                        }
                    }
                }

                return _databaseSingleton;
            }
        }

        // SINGLETON PATTERN 
        private KeyValueStorageSql KeyValueTable
        {
            get
            {
                if (_keyValueTableSingleton == null)
                {
                    lock (_keyValueTableLock)
                    {
                        if (_keyValueTableSingleton == null)
                        {
                            // Reading Database here opens the connection first if needed.
                            _keyValueTableSingleton = new KeyValueStorageSql(Database.GetTable<KeyValueSql>(false));
                        }
                    }
                }

                return _keyValueTableSingleton;
            }
        }
        #endregion

        /// <summary>
        /// These members forward to the shared key/value table; whichever runs first also builds
        /// the connection.
        /// </summary>
        public void ClearKey(string key)
        {
            KeyValueTable.ClearKey(key);
        }
        public DateTime? GetDateTime(string key)
        {
            return KeyValueTable.GetDateTime(key);
        }
        public DateTime? GetDateTime(string key, DateTime? defaultValue)
        {
            return KeyValueTable.GetDateTime(key, defaultValue);
        }

        public int? GetInt(string key)
        {
            return KeyValueTable.GetInt(key);
        }

        public int? GetInt(string key, int? defaultValue)
        {
            return KeyValueTable.GetInt(key, defaultValue);
        }

        public long? GetLong(string key)
        {
            return KeyValueTable.GetLong(key);
        }

        public long? GetLong(string key, long? defaultValue)
        {
            return KeyValueTable.GetLong(key, defaultValue);
        }

        public string GetString(string key)
        {
            return KeyValueTable.GetString(key);
        }

        public string GetString(string key, string defaultValue)
        {
            return KeyValueTable.GetString(key, defaultValue);
        }

        public TObj GetObject<TObj>(string key, TObj defaultValue)
            where TObj : new()
        {
            return KeyValueTable.GetObject<TObj>(key, defaultValue);
        }

        public void PutDateTime(string key, DateTime? value)
        {
            KeyValueTable.PutDateTime(key, value);
        }

        public void PutObject<TObj>(string key, TObj obj)
            where TObj : new()
        {
            KeyValueTable.PutObject<TObj>(key, obj);
        }

        public void PutInt(string key, int? value)
        {
            KeyValueTable.PutInt(key, value);
        }

        public void PutLong(string key, long? value)
        {
            KeyValueTable.PutLong(key, value);
        }

        public void PutString(string key, string value)
        {
            KeyValueTable.PutString(key, value);
        }
    }
}
