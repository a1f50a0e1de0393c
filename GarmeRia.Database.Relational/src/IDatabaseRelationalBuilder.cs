namespace GarmeRia.Database.Relational
{
    /// <summary>
    /// Creates a database file, or opens it when it exists.
    /// </summary>
    public interface IDatabaseRelationalBuilder
    {
        /// <summary>The database stored as <paramref name="fileName"/> in <paramref name="folder"/>.</summary>
        IDatabaseRelational Build(string folder, string fileName);
    }
}
