/*
 * Names the SQLite key-value table and its two columns as internal constants.
 */
namespace GarmeRia.Database.RelationalSqLite
{

	public static class KeyValueSqlConstants
	{
		internal const string TABLE_NAME = "key_value";
		internal const string COLUMN_KEY = "key";
		internal const string COLUMN_VALUE = "value";
	}
}
