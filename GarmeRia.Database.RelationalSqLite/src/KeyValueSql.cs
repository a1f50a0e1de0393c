using SQLite;

namespace GarmeRia.Database.RelationalSqLite
{
    /// <summary>
    /// One row of the key-value table: a text value under a unique key.
    /// </summary>
    [Table(KeyValueSqlConstants.TABLE_NAME)]
    public class KeyValueSql
    {
        /// <summary>The key (primary key).</summary>
        [PrimaryKey, Column(KeyValueSqlConstants.COLUMN_KEY)]
        public string Key { get; set; }

        /// <summary>The value, as text.</summary>
        [Column(KeyValueSqlConstants.COLUMN_VALUE)]
        public string Value { get; set; }
    }
}
