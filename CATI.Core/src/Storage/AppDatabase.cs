/*
 * Keeps the app's SQLite database with a key/value table inside it, and offers typed key/value
 * access, table wrappers and raw SQL calls over one shared connection. The connection and the
 * key/value table sit in static fields built lazily under double-checked locks. Every instance
 * therefore shares them, and the file location comes from whichever instance first reaches
 * Database. The file system comes either straight from a constructor or lazily from the container.
 * CreateDatabaseAsync sets up a fresh install and UpdateDatabaseAsync brings an older schema
 * forward; both decide what to do from the version number stored in the key/value table.
 */
using CATI.Core.Extensions;
using GarmeRia.Core;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.FileSystem.Common;
using GarmeRia.InversionOfControl.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CATI.Core.Storage
{
    public class AppDatabase : GarmeRia.KeyValueStorage.Common.IKeyValueStorage
    {
        private const string DB_NAME = "Cati.db";

        // Keys for Key/Value table
        private const string INSTALL_ID_KEY = "installId";
        private const string SESSION_ID_KEY = "sessionId";
        /// <summary>
        /// Holds the schema version. CreateDatabaseAsync treats its absence as a database never set
        /// up, and UpdateDatabaseAsync reads the absence as version 0.
        /// </summary>
        private const string VERSION_KEY = "dbVersion";

        // Locks for singleton generation
        private static readonly object _databaseLock = new object();
        private static readonly object _keyValueTableLock = new object();

        // Pattern standards
        private readonly InversionOfControlLazyLoad _ioc;

        // Database Versions 
        public const int CURRENT_VERSION = 2;


        #region Singletons
        /// <summary>
        /// Per instance, unlike the two static fields below; set by the file-system constructor or
        /// filled from the container on first use.
        /// </summary>
        private IFileSystemMobile _fileSystemSingleton;
        /// <summary>
        /// Static, so every AppDatabase shares it: once built, later instances reuse it whatever
        /// file system they were given.
        /// </summary>
        private static IDatabaseRelational _databaseSingleton;
        private static KeyValueStorageSql _keyValueTableSingleton;
        #endregion

        #region Properties

        /// <summary>
        /// Generates and returns a new install id the first time it's accessed, storing it in disk,
        /// on subsequent runs it returns the same id.
        /// </summary>
        public string InstallId
        {
            get
            {
                // Null means the id has not been loaded in this run; storage is read once and the
                // field serves later reads.
                if (_installId == null)
                {
                    _installId = GetString(INSTALL_ID_KEY);

                    // An empty stored string counts as missing, so a new GUID is generated and
                    // written over it.
                    if (string.IsNullOrEmpty(_installId))
                    {
                        _installId = Guid.NewGuid().ToString();
                        PutString(INSTALL_ID_KEY, _installId);
                    }
                }
                return _installId;
            }
        }

        /// <summary>
        /// Replaces both the cached and the stored id, so InstallId returns this value from now on;
        /// passing null empties the cache, so the next InstallId read goes back to storage.
        /// </summary>
        public void OverrideInstallId(string id)
        {
            _installId = id;
            PutString(INSTALL_ID_KEY, id);
        }

        private string _installId = null;

        /// <summary>
        /// The getter returns only the in-memory field and does not read storage; the setter
        /// updates the field and also writes the value under the session key.
        /// </summary>
        public string SessionId
        {
            get => _sessionId;
            set { _sessionId = value; PutString(SESSION_ID_KEY, value); }
        }

        private string _sessionId;
        #endregion

        #region Constructors
        /// <summary>
        /// Wraps the container so that IFileSystemMobile is resolved only when FileSystem is first
        /// read.
        /// </summary>
        public AppDatabase(IInversionOfControl ioc)
        {
            if (ioc == null) { throw new ArgumentNullException("ioc"); }

            _ioc = new InversionOfControlLazyLoad(ioc);
        }

        /// <summary>
        /// FileSystem returns this instance and never reaches the container, which this constructor
        /// leaves null.
        /// </summary>
        public AppDatabase(IFileSystemMobile fileSystem)
        {
            if (fileSystem == null) { throw new ArgumentNullException("fileSystem"); }
      
            _fileSystemSingleton = fileSystem;
        }
        #endregion

        #region Database Setup

        /// <summary>
        /// For a fresh install: with no stored version it creates the past-poll and reconnect
        /// tables and stores CURRENT_VERSION (2). A following UpdateDatabaseAsync then finds
        /// version 2 and runs no step. The version check itself opens the connection and the
        /// key/value table if needed.
        /// </summary>
        public async Task CreateDatabaseAsync()
        {
            var database = Database;

            if (!GetInt(VERSION_KEY).HasValue)
            {
                await database.CreateTableAsync<PastPollRecord>();
                await database.CreateTableAsync<ReConnectRecord>();

                PutInt(VERSION_KEY, CURRENT_VERSION);
            }
        }

        public async Task<bool> UpdateDatabaseAsync()
        {
            // -----------------------------------------------------------------------
            //  DATABASE VERSION HISTORY
            // -----------------------------------------------------------------------
            // 1.   Added past_polls table
            //          -2020/11/10
            // 2.   Changed callback to reconnect table. Had to change table due to 
            //      improved recontact and callback tracking attributes. This replaced
            //      the callback table.
            //          - 2021/01/08
            // -----------------------------------------------------------------------

            var success = true;
            // A backup is taken before any step, even when the stored version is already current;
            // the finally block deletes it whatever the outcome.
            var backupFile = Database.CreateBackup();
            try
            {
                // Read once, so later steps compare against this original value and not the one
                // just written. A missing version gives 0 and both steps run; 1 runs only the
                // version 2 step; 2 or more runs nothing and returns true.
                var lastVersion = GetInt(VERSION_KEY).GetValueOrDefault();

                // ------------------------------------------------------
                // Version 1 Update -- Add PastPollTable
                // ------------------------------------------------------
                if (lastVersion < 1)
                {
                    // ensure the callback table is briefly created
                    await Database.GetTableAsync<CallBackRecord>();
                    
                    // ensure the past poll table is created                   
                    await Database.GetTableAsync<PastPollRecord>();

                    // Stored as soon as step 1 finishes. If step 2 then reports failure without
                    // throwing, the database stays at version 1 and step 2 runs again on the next
                    // call.
                    PutInt(VERSION_KEY, 1);
                }

                // ------------------------------------------------------
                // Version 2 Update -- Migrate Callback => Reconnects
                //                     Delete Callback table
                // ------------------------------------------------------
                if (lastVersion < 2)
                {
                    // Migrate data from callback to reconnect
                    var callBackTable = await Database.GetTableAsync<CallBackRecord>(false);
                    var reConnectTable = await Database.GetTableAsync<ReConnectRecord>();
                    // The callback table is dropped only when migration succeeds. On failure it
                    // stays for a later attempt, the version below is not raised and the
                    // method returns false.
                    if (callBackTable != null)
                    {
                        success = await MigrateFromCallBackToReContactRecords(callBackTable, reConnectTable);

                        // ensure that data was indeed migrated.
                        if (success)
                        {
                            Database.DropTable<CallBackRecord>();
                        }
                    }


                    // When no callback table was returned (null), success is still true here, so
                    // the version is raised to 2 without any migration.
                    if (success)
                    {
                        PutInt(VERSION_KEY, CURRENT_VERSION);
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception thrown by the steps above restores the database from the backup
                // taken at the start, and the method returns false.
                Log.Error("Exception while updating AppDatabase.UpdateDatabaseAsync", error);

                Database.RestoreFromBackup(backupFile);

                success = false;
            }
            finally
            {
                if (File.Exists(backupFile))
                    File.Delete(backupFile);
            }

            return success;
        }

        /// <summary>
        /// Copies every callback row into the reconnect table through ConvertToReConnectRecord. It
        /// never throws: any error becomes a critical log entry and false. A null or empty read
        /// inserts nothing and still returns true.
        /// </summary>
        private async Task<bool> MigrateFromCallBackToReContactRecords(IRelationalDatabaseTable<CallBackRecord> callBackTable,
                                                                       IRelationalDatabaseTable<ReConnectRecord> reConnectTable)
        {
            try
            {
                var callBacks = await callBackTable.AllRecordsAsync();
                // Select is deferred, so Count() and InsertAllAsync each walk the sequence and run
                // the conversion over every callback.
                var reconnectRecords = callBacks?.Select(cb => cb.ConvertToReConnectRecord());
                var convertedCount = reconnectRecords?.Count() ?? 0;
                if (convertedCount > 0)
                {
                    await reConnectTable.InsertAllAsync(reconnectRecords);
                }
                return true;
            }
            catch (Exception err)
            {
                Log.Critical($"There was an exception while trying to migrate from callback to reconnect", err);
                return false;
            }
        }
        #endregion

        #region File to Disk Storage Related
        /// <summary>
        /// Resolved from the container on the first read when no file system was passed in, then
        /// cached in this instance; no lock is taken here.
        /// </summary>
        public IFileSystemMobile FileSystem
        {
            get
            {
                if (_fileSystemSingleton == null)
                {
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
                            // The path comes from this instance's FileSystem, but the result goes
                            // into the static field that all instances reuse.
                            _databaseSingleton = factory
                                                 .GetRelationalBuilder()
                                                 .Build(FileSystem.GetAppDirectory(), DB_NAME);
                            // The key/value table is created together with the connection, so Get
                            // and Put calls work before any setup method runs.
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
                            // Reading Database here opens the connection first if needed, so any
                            // Get or Put call is enough to open the database.
                            _keyValueTableSingleton = new KeyValueStorageSql(Database.GetTable<KeyValueSql>(false));
                        }
                    }
                }

                return _keyValueTableSingleton;
            }
        }
        #endregion

        /// <summary>
        /// Each key/value member from here on forwards to the shared KeyValueTable; whichever one
        /// is called first also builds the connection and the key/value table.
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
        #region Relational Database Helpers

        /// <summary>
        /// Returns a new wrapper on each call; all wrappers share the one static connection.
        /// </summary>
        public ReConnectTable GetReConnectTable()
        {
            return new ReConnectTable(Database.GetTable<ReConnectRecord>(false));
        }
        
        public PastPollTable GetPastPollTable()
        {
            return new PastPollTable(Database.GetTable<PastPollRecord>(false));
        }

        /// <summary>
        /// Reading Database opens the connection if needed. The null branch logs and returns 0
        /// instead of throwing, and the SQL helpers below do the same with an empty list or
        /// default(T).
        /// </summary>
        public int Execute(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args)
        {
            if (Database != null)
            {
                return Database.Execute(sql, severity, args);
            }

            Log.Error("Execute called with Database being null");
            return 0;
        }

        public async Task<int> ExercuteAsync(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args)
        {
            if (Database != null)
            {
                return await Database.ExercuteAsync(sql, severity, args);
            }

            Log.Error("ExercuteAsync called with Database being null");
            return 0;
        }

        public IList<T> Query<T>(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args) where T : new()
        {
            if (Database != null)
            {
                return Database.Query<T>(sql, severity, args);
            }

            Log.Error("Query<T> called with Database being null");
            return new List<T>();
        }

        public async Task<IList<T>> QueryAsync<T>(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args) where T : new()
        {
            if (Database != null)
            {
                return await Database.QueryAsync<T>(sql, severity, args);
            }

            Log.Error("QueryAsync<T> called with Database being null");
            return new List<T>();
        }
        /// <summary>
        /// default(T) is 0, false or null depending on T, so a caller cannot tell a missing
        /// database from a genuine zero or null result.
        /// </summary>
        public T QueryScalar<T>(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args)
        {
            if (Database != null)
            {
                return Database.QueryScalar<T>(sql, severity, args);
            }

            Log.Error("QueryScalar<T> called with Database being null");
            return default;
        }

        public async Task<T> QueryScalarAsync<T>(string sql, GarmeRia.Core.Services.LogSeverity severity = GarmeRia.Core.Services.LogSeverity.DEBUG, params object[] args)
        {
            if (Database != null)
            {
                return await Database.QueryScalarAsync<T>(sql, severity, args);
            }

            Log.Error("QueryScalarAsync<T> called with Database being null");
            return default;
        }
        #endregion

    }
}
