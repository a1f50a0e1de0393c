/*
 * Holds the SQL table and column names for the past_polls table.
 */
namespace CATI.Core.Storage
{
    public static class PastPollSqlConstants
    {
        internal const string TABLE_NAME = "past_polls";

        internal const string COLUMN_POLL_ID = "poll_id";
        internal const string COLUMN_PUBLIC_NAME = "public_name";
    }
}
