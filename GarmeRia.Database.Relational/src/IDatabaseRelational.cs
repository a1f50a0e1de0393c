using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeRia.Core.Services;

namespace GarmeRia.Database.Relational
{
    /// <summary>
    /// A relational database whose tables are mapped to record classes.
    /// </summary>
    public interface IDatabaseRelational
    {
        /// <summary>Creates the table of <typeparamref name="T"/> if it is missing.</summary>
        void CreateTable<T>() where T : new();

        /// <summary>Creates the table of <typeparamref name="T"/> if it is missing.</summary>
        Task CreateTableAsync<T>() where T : new();

        /// <summary>
        /// The table of <typeparamref name="T"/>; when it is missing it is created, or, with
        /// <paramref name="create"/> false, null is returned.
        /// </summary>
        IRelationalDatabaseTable<T> GetTable<T>(bool create = true) where T : new();

        /// <summary>As <see cref="GetTable{T}"/>.</summary>
        Task<IRelationalDatabaseTable<T>> GetTableAsync<T>(bool create = true) where T : new();

        /// <summary>Deletes the table of <typeparamref name="T"/> with its records.</summary>
        void DropTable<T>() where T : new();

        /// <summary>Copies the database to a new file and returns that file's path.</summary>
        string CreateBackup();

        /// <summary>Replaces the database's content with the copy made by <see cref="CreateBackup"/>.</summary>
        void RestoreFromBackup(string backupFile);

        /// <summary>Runs a statement with parameters; returns the number of rows changed.</summary>
        int Execute(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args);

        /// <summary>As <see cref="Execute"/>.</summary>
        Task<int> ExercuteAsync(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args);

        /// <summary>The rows of a query, mapped to <typeparamref name="T"/>.</summary>
        IList<T> Query<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args) where T : new();

        /// <summary>As <see cref="Query{T}"/>.</summary>
        Task<IList<T>> QueryAsync<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args) where T : new();

        /// <summary>The first column of the first row of a query.</summary>
        T QueryScalar<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args);

        /// <summary>As <see cref="QueryScalar{T}"/>.</summary>
        Task<T> QueryScalarAsync<T>(string sql, LogSeverity severity = LogSeverity.DEBUG, params object[] args);
    }
}
