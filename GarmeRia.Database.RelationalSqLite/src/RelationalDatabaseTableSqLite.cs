/*
 * Exposes one mapped table over a connection owned by the database object, with each method a
 * direct sqlite-net call for T. The async members run the synchronous call on a pool thread and
 * share the connection with everything else using it. Query and ExecuteAsync take SQL with "?"
 * placeholders that the connection binds from args.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeRia.Database.Relational;

using SQLite;

namespace GarmeRia.Database.RelationalSqLite
{
    /// <summary>
    /// A table of a SQLite database, mapped to <typeparamref name="T"/> by sqlite-net's attributes.
    /// The async members run the same work on a pool thread.
    /// </summary>
    public class RelationalDatabaseTableSqLite<T> : IRelationalDatabaseTable<T> where T : new()
    {
        private readonly SQLiteConnection _connection;

        /// <summary>The table of <typeparamref name="T"/> in <paramref name="connection"/>'s database.</summary>
        public RelationalDatabaseTableSqLite(SQLiteConnection connection)
        {
            _connection = connection;
        }

        /// <inheritdoc/>
        public T Get(object key)
        {
            // Find looks the row up by T's primary key and returns null when no row matches.
            return _connection.Find<T>(key);
        }

        /// <inheritdoc/>
        public Task<T> GetAsync(object key)
        {
            return Task.Run(() => Get(key));
        }

        /// <inheritdoc/>
        public bool HasValue(object key)
        {
            // Loads the whole row just to test whether it exists.
            return Get(key) != null;
        }

        /// <inheritdoc/>
        public int Insert(T record, bool replace = false)
        {
            // With replace, INSERT OR REPLACE overwrites a row with the same key; without it, a
            // duplicate key makes the insert throw. Passing typeof(T) maps the record as T even
            // when it is of a derived type.
            return replace ? _connection.InsertOrReplace(record, typeof(T)) : _connection.Insert(record, typeof(T));
        }

        /// <inheritdoc/>
        public Task<int> InsertAsync(T record, bool replace = false)
        {
            return Task.Run(() => Insert(record, replace));
        }

        /// <inheritdoc/>
        public Task<int> InsertAllAsync(IEnumerable<T> records)
        {
            // sqlite-net runs InsertAll in one transaction, so a failure part-way adds none of the
            // records.
            return Task.Run(() => _connection.InsertAll(records, typeof(T)));
        }

        /// <inheritdoc/>
        public Task<int> UpdateAsync(T record)
        {
            // The row is matched by primary key; the result is the number of rows changed, 0 when
            // no row matches.
            return Task.Run(() => _connection.Update(record, typeof(T)));
        }

        /// <inheritdoc/>
        public int Delete(T record)
        {
            // Only the record's primary key is used to find the row.
            return _connection.Delete(record);
        }

        /// <inheritdoc/>
        public Task<int> DeleteAsync(T record)
        {
            return Task.Run(() => Delete(record));
        }

        /// <inheritdoc/>
        public Task<int> DeleteAllAsync()
        {
            return Task.Run(() => _connection.DeleteAll<T>());
        }

        /// <inheritdoc/>
        public IList<T> AllRecords()
        {
            // Reads every row of the table into a list.
            return _connection.Table<T>().ToList();
        }

        /// <inheritdoc/>
        public Task<IList<T>> AllRecordsAsync()
        {
            return Task.Run(AllRecords);
        }

        /// <inheritdoc/>
        public IList<T> Query(string sql, params object[] args)
        {
            return _connection.Query<T>(sql, args);
        }

        /// <inheritdoc/>
        public Task<IList<T>> QueryAsync(string sql, params object[] args)
        {
            return Task.Run(() => Query(sql, args));
        }

        /// <inheritdoc/>
        public Task<int> ExecuteAsync(string sql, params object[] args)
        {
            return Task.Run(() => _connection.Execute(sql, args));
        }
    }
}
