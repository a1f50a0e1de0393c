/*
 * Holds the SQL table and column names for the reconnect table; the constants are internal to this
 * assembly although the class is public.
 */
namespace CATI.Core.Storage
{
    public static class ReConnectConsts
    {
        internal const string TABLE_NAME = "reconnect";

        internal const string COLUMN_ID = "id";
        internal const string COLUMN_ENUMERATOR_ID = "enumerator_id";
        /// <summary>
        /// The stored column is created_date_utc, not created_datetime_utc, so queries should use
        /// the constant rather than retype the name.
        /// </summary>
        internal const string COLUMN_CREATED_DATETIME_UTC = "created_date_utc";

        internal const string COLUMN_POLL_ID = "poll_id";
        internal const string COLUMN_POLL_VERSION = "poll_version";
        internal const string COLUMN_POLL_PUBLIC_NAME = "poll_name";

        internal const string COLUMN_EXPIRES_DATETIME_UTC = "expires_datetime_utc";


        internal const string COLUMN_USER_POLL_STATE_ID = "user_poll_state_id";

        internal const string COLUMN_SURVEY_CONTEXT_PATH = "survey_context_path";

        /// <summary>
        /// The column string approached_datetime has no _utc suffix, unlike the constant name, so
        /// go by the string when writing raw SQL.
        /// </summary>
        internal const string COLUMN_APPROACHED_DATETIME_UTC = "approached_datetime";
        internal const string COLUMN_RECONTACT_TYPE = "recontact_type";
        internal const string COLUMN_RETURN_DATETIME_UTC = "return_datetime_utc";
        internal const string COLUMN_ADDRESS = "address";
        internal const string COLUMN_COUNTRY_CODE = "country_code";
        /// <summary>
        /// These three dialer columns and country_code share their strings with CallBackConstants,
        /// so values copied from callback rows land in same-named columns.
        /// </summary>
        internal const string COLUMN_DIALER_SAMPLE_TYPE = "dialer_sample_type";
        internal const string COLUMN_DIALER_VALUE = "dialer_value";
        internal const string COLUMN_DIALER_INTERNATIONAL_VALUE = "dialer_international_value";

        internal const string COLUMN_CLIENT_LANG = "client_language";
        internal const string COLUMN_IS_RECORDING = "is_recording";
        internal const string COLUMN_NOTES = "notes";
        internal const string COLUMN_SERVER_JSON = "server_json";
    }
}
