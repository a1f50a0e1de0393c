/*
 * Maps one row of the callback table, which UpdateDatabaseAsync reads when converting old rows
 * into reconnect rows before it drops the table.
 */
using GarmeRia.Package.Survey.Models;
using System;
using SQLite;

namespace CATI.Core.Storage
{
    [Obsolete("The original CallbackTable 'callback' had to be redesigned to account for recontact and callback tracking. " +
              "This table was removed in v2 of the AppDatabase and this should not be used in future endevors OTHER THAN transfering data " +
              "from the 'callback' database to the 'recontact' database.")]
    [Table("callback")]
    public class CallBackRecord
    {
        /// <summary>
        /// Nullable with AutoIncrement, so a record inserted with a null id gets its key assigned
        /// by SQLite.
        /// </summary>
        [Column("id"), PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        [Column("enumerator_id")]
        public string EnumeratorId { get; set; }

        [Column("parent_user_poll_state_id")]
        public string ParentUserPollStateId { get; set; }

        [Column("dialer_sample_type")]
        public DialerSampleType DialerSampleType { get; set; }

        [Column("dialer_value")]
        public string DialerValue { get; set; }

        [Column("dialer_international_value")]
        public string DialerInternationalValue { get; set; }

        [Column("country_code")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Stored as UTC and not nullable, so every row has a callback time; only the expiry below
        /// may be empty.
        /// </summary>
        [Column("callback_datetime_utc")]
        public DateTime CallbackDateTimeUtc { get; set; }
        
        /// <summary>
        /// Not stored as a column; it converts the UTC value to device local time on each read and
        /// is never null despite its nullable type.
        /// </summary>
        [Ignore]
        public DateTime? CallbackDateTimeLocal => CallbackDateTimeUtc.ToLocalTime();

        /// <summary>
        /// A null expiry keeps the row out of the expired-records query in CallbackTable.
        /// </summary>
        [Column("expires_datetime_utc")]
        public DateTime? ExpiresDateTimeUtc { get; set; }

        [Column("poll_id")]
        public long PollId { get; set; }

        [Column("poll_version")]
        public long PollVersion { get; set; }

        [Column("is_recording")]
        public bool IsRecording { get; set; }

        [Column("notes")]
        public string Notes { get; set; }

        [Column("survey_context_path")]
        public string SurveyContextFilePath { get; set; }

        [Column("client_language")]
        public string ClientLanguage { get; set; }

        [Column("created_date_utc")]
        public DateTime CreatedDateUtc { get; set; }

    }

}
