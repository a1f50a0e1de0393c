using System.IO;
using System.Threading.Tasks;

using GarmeRia.Database.Relational;

using SQLite;

namespace GarmeRia.Database.RelationalSqLite
{
    /// <summary>
    /// Makes SQLite databases: the builder creates the file when it is missing, opening requires
    /// it to exist.
    /// </summary>
    public class DatabaseFactoryMobileSqLiteAsync : IDatabaseRelationalFactory, IDatabaseRelationalBuilder
    {
        /// <inheritdoc/>
        public IDatabaseRelationalBuilder GetRelationalBuilder()
        {
            return this;
        }

        /// <inheritdoc/>
        public IDatabaseRelational Build(string folder, string fileName)
        {
            return new DatabaseRelationalSqLite(Path.Combine(folder, fileName), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <inheritdoc/>
        public Task<IDatabaseRelational> OpenDatabaseAsync(string folder, string fileName)
        {
            return Task.Run(() => (IDatabaseRelational)new DatabaseRelationalSqLite(Path.Combine(folder, fileName), SQLiteOpenFlags.ReadWrite));
        }
    }
}
