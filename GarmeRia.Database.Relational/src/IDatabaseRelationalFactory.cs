using System.Threading.Tasks;

namespace GarmeRia.Database.Relational
{
    /// <summary>
    /// Makes relational databases stored in files.
    /// </summary>
    public interface IDatabaseRelationalFactory
    {
        /// <summary>A builder that creates (or opens) a database file.</summary>
        IDatabaseRelationalBuilder GetRelationalBuilder();

        /// <summary>Opens the existing database file <paramref name="fileName"/> in <paramref name="folder"/>.</summary>
        Task<IDatabaseRelational> OpenDatabaseAsync(string folder, string fileName);
    }
}
