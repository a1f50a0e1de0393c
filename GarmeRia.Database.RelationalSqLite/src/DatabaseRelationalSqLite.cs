/*
 * Wraps one SQLite connection and hands that same connection to every table wrapper it creates, so
 * tables, raw statements and backups all go through it. The connection is opened in serialized
 * (full mutex) mode, and each async member only runs its synchronous twin through Task.Run, so
 * concurrent calls are ordered by the connection's own lock. Execute, Query and QueryScalar log
 * the SQL text at the given severity before running it. Backups are written next to the database
 * file, named after it with a ".bak" suffix.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeRia.Core;
using GarmeRia.Core.Services;
using GarmeRia.Database.Relational;

using SQLite;

namespace GarmeRia.Database.RelationalSqLite
{
    /// <summary>
    /// A SQLite database file, opened once and shared by all threads (serialized connection).
    /// The async members run the same work on a pool thread.
    /// </summary>
    public class DatabaseRelationalSqLite : IDatabaseRelational
    {
        /// <summary>
        /// Kept so the backup file can be named after the database and a restore can copy into the
        /// same file.
        /// </summary>
        private readonly string _path;
        private readonly SQLiteConnection _connection;

        /// <summary>Opens the database file at <paramref name="path"/> with <paramref name="flags"/>.</summary>
        public DatabaseRelationalSqLite(string path, SQLiteOpenFlags flags)
        {
            _path = path;
            // FullMutex is added to whatever flags the caller passes, because the async members
            // use this one connection from pool threads at the same time.
            _connection = new SQLiteConnection(path, flags | SQLiteOpenFlags.FullMutex);
        }

        /// <inheritdoc/>
        public void CreateTable<T>() where T : new()
        {
            // sqlite-net creates the table from T's mapping, or adds missing columns when it
            // already exists, so repeated calls are harmless.
            _connection.CreateTable<T>();
        }

        /// <inheritdoc/>
        public Task CreateTableAsync<T>() where T : new()
        {
            return Task.Run(CreateTable<T>);
        }

        /// <inheritdoc/>
        public IRelationalDatabaseTable<T> GetTable<T>(bool create = true) where T : new()
        {
            // With create set, the table is created or brought up to date before the wrapper is
            // returned.
            if (create)
            {
                CreateTable<T>();
            }
            else if (_connection.GetTableInfo(_connection.GetMapping<T>().TableName).Count == 0)
            {
                return null;
            }
            // Each call builds a new wrapper over the shared connection.
            return new RelationalDatabaseTableSqLite<T>(_connection);
        }

        /// <inheritdoc/>
        public Task<IRelationalDatabaseTable<T>> GetTableAsync<T>(bool create = true) where T : new()
        {
            return Task.Run(() => GetTable<T>(create));
        }

        /// <inheritdoc/>
        public void DropTable<T>() where T : new()
        {
            _connection.DropTable<T>();
        }

        /// <inheritdoc/>
        public string CreateBackup()
        {
            // For a database at "/data/app.db" the backup is "/data/app.db.bak".
            var backupFile = _path + ".bak";
            _connection.Backup(backupFile);
            return backupFile;
        }

        /// <inheritdoc/>
        public void RestoreFromBackup(string backupFile)
        {
            // Works in the opposite direction from CreateBackup: the backup file is opened
            // read-only and copied into the database path through SQLite's backup.
            using (var backup = new SQLiteConnection(backupFile, SQLiteOpenFlags.ReadOnly))
            {
                backup.Backup(_path);
            }
        }

        /// <inheritdoc/>
        public int Execute(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args)
        {
            // Only the SQL text is logged; the args reach the connection as bound parameters.
            LogSql(severity, sql);
            return _connection.Execute(sql, args);
        }

        /// <inheritdoc/>
        public Task<int> ExercuteAsync(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args)
        {
            return Task.Run(() => Execute(sql, severity, args));
        }

        /// <inheritdoc/>
        public IList<T> Query<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args) where T : new()
        {
            LogSql(severity, sql);
            return _connection.Query<T>(sql, args);
        }

        /// <inheritdoc/>
        public Task<IList<T>> QueryAsync<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args) where T : new()
        {
            return Task.Run(() => Query<T>(sql, severity, args));
        }

        /// <inheritdoc/>
        public T QueryScalar<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args)
        {
            LogSql(severity, sql);
            return _connection.ExecuteScalar<T>(sql, args);
        }

        /// <inheritdoc/>
        public Task<T> QueryScalarAsync<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args)
        {
            return Task.Run(() => QueryScalar<T>(sql, severity, args));
        }

        private static void LogSql(LogSeverity severity, string sql)
        {
            // LogSeverity.None turns logging off for this one statement.
            if (severity != LogSeverity.None)
            {
                Log.Write(severity, "SQL: " + sql);
            }
        }
    }
}
