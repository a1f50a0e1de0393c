/*
 * Names of the SQLite callback table and its columns, used for the service's query conditions and
 * ordering.
 */
namespace CATI.Core.Storage
{
    public static class CallbackSqlConstants
    {
        /// <summary>
        /// CallBackService also writes "callback" and some column names as literals in its queries,
        /// so renaming here requires updating those queries too.
        /// </summary>
        internal const string TABLE_NAME = "callback";

        internal const string COLUMN_ID = "id";

        internal const string COLUMN_ENUMERATOR_ID = "enumerator_id";

        internal const string COLUMN_USER_POLL_STATE_ID = "parent_user_poll_state_id";

        internal const string COLUMN_DIALER_SAMPLE_TYPE = "dialer_sample_type";

        internal const string COLUMN_DIALER_VALUE = "dialer_value";

        internal const string COLUMN_DIALER_INTERNATIONAL_VALUE = "dialer_international_value";

        internal const string COLUMN_COUNTRY_CODE = "country_code";

        /// <summary>
        /// Callback listings are ordered by this column, and range counts filter on it.
        /// </summary>
        internal const string COLUMN_CALLBACK_DATETIME_UTC = "callback_datetime_utc";

        /// <summary>
        /// Nullable expiry time, used to decide which callbacks count as expired.
        /// </summary>
        internal const string COLUMN_EXPIRES_DATETIME_UTC = "expires_datetime_utc";

        internal const string COLUMN_POLL_ID = "poll_id";

        internal const string COLUMN_POLL_VERSION = "poll_version";

        /// <summary>
        /// Holds the path returned when the survey context file is saved, later split into folder
        /// and file name.
        /// </summary>
        internal const string COLUMN_SURVEY_CONTEXT_PATH = "survey_context_path";

        internal const string COLUMN_CLIENT_LANG = "client_language";

        internal const string COLUMN_INTRO_TEXT = "intro_text";

        internal const string COLUMN_CONFIRMATION_TEXT = "confirmation_text";

        internal const string COLUMN_DEMOGRAPHICS_JSON = "user_demographics";

        internal const string COLUMN_IS_RECORDING = "is_recording";

        internal const string COLUMN_NOTES = "notes";

        internal const string COLUMN_CREATED_DATE_UTC = "created_date_utc";
    }
}
