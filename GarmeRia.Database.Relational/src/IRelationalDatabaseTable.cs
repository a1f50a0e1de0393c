using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeRia.Database.Relational
{
    /// <summary>
    /// One table of a relational database, holding records of type <typeparamref name="T"/>.
    /// </summary>
    public interface IRelationalDatabaseTable<T> where T : new()
    {
        /// <summary>The record with primary key <paramref name="key"/>, or null.</summary>
        T Get(object key);

        /// <summary>As <see cref="Get"/>.</summary>
        Task<T> GetAsync(object key);

        /// <summary>Whether a record with primary key <paramref name="key"/> exists.</summary>
        bool HasValue(object key);

        /// <summary>Adds a record; with <paramref name="replace"/> a record with the same key is replaced.</summary>
        int Insert(T record, bool replace = false);

        /// <summary>As <see cref="Insert"/>.</summary>
        Task<int> InsertAsync(T record, bool replace = false);

        /// <summary>Adds all <paramref name="records"/> in one transaction.</summary>
        Task<int> InsertAllAsync(IEnumerable<T> records);

        /// <summary>Saves the changed fields of an existing record.</summary>
        Task<int> UpdateAsync(T record);

        /// <summary>Deletes a record, found by its primary key.</summary>
        int Delete(T record);

        /// <summary>As <see cref="Delete"/>.</summary>
        Task<int> DeleteAsync(T record);

        /// <summary>Deletes every record of the table.</summary>
        Task<int> DeleteAllAsync();

        /// <summary>Every record of the table.</summary>
        IList<T> AllRecords();

        /// <summary>As <see cref="AllRecords"/>.</summary>
        Task<IList<T>> AllRecordsAsync();

        /// <summary>The records a query with parameters returns.</summary>
        IList<T> Query(string sql, params object[] args);

        /// <summary>As <see cref="Query"/>.</summary>
        Task<IList<T>> QueryAsync(string sql, params object[] args);

        /// <summary>Runs a statement with parameters; returns the number of rows changed.</summary>
        Task<int> ExecuteAsync(string sql, params object[] args);
    }
}
