/*
 * Names the SQL table and columns of the callback table; the Obsolete attribute limits its
 * intended use to moving rows into the recontact table.
 */
using System;

namespace CATI.Core.Storage
{
    [Obsolete("The original CallbackTable 'callback' had to be redesigned to account for recontact and callback tracking. This table was removed in v2 of the AppDatabase and this should not be used in future endevors OTHER THAN transfering data from the 'callback' database to the 'recontact' database.")]
    public static class CallBackConstants
    {
        /// <summary>
        /// Constants are internal, so only code in this assembly can use them even though the class
        /// is public.
        /// </summary>
        internal const string TABLE_NAME = "callback";

        internal const string COLUMN_ID = "id";
        internal const string COLUMN_ENUMERATOR_ID = "enumerator_id";
        /// <summary>
        /// The column string is parent_user_poll_state_id, while ReConnectConsts uses
        /// user_poll_state_id, so a copy between the two tables needs its own mapping for this
        /// column.
        /// </summary>
        internal const string COLUMN_USER_POLL_STATE_ID = "parent_user_poll_state_id";
        internal const string COLUMN_DIALER_SAMPLE_TYPE = "dialer_sample_type";
        internal const string COLUMN_DIALER_VALUE = "dialer_value";
        internal const string COLUMN_DIALER_INTERNATIONAL_VALUE = "dialer_international_value";
        internal const string COLUMN_COUNTRY_CODE = "country_code";
        internal const string COLUMN_CALLBACK_DATETIME_UTC = "callback_datetime_utc";
        internal const string COLUMN_EXPIRES_DATETIME_UTC = "expires_datetime_utc";

        internal const string COLUMN_POLL_ID = "poll_id";
        internal const string COLUMN_POLL_VERSION = "poll_version";
        internal const string COLUMN_SURVEY_CONTEXT_PATH = "survey_context_path";
        internal const string COLUMN_CLIENT_LANG = "client_language";
        internal const string COLUMN_IS_RECORDING = "is_recording";
        internal const string COLUMN_NOTES = "notes";
        internal const string COLUMN_CREATED_DATE_UTC = "created_date_utc";
    }
}
