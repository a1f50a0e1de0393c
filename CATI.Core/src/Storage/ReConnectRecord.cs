using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Models;
using System;
using SQLite;

namespace CATI.Core.Storage
{
    /// <summary>
    /// Replaced the "callback" table in v2; one table holds both callbacks and recontacts, told
    /// apart by ReContactType.
    /// </summary>
    [Table("reconnect")]
    public class ReConnectRecord
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        [Column("enumerator_id")]
        public string EnumeratorId { get; set; }

        [Column("created_date_utc")]
        public DateTime CreatedDateTimeUtc { get; set; }

        [Column("poll_id")]
        public long PollId { get; set; }

        [Column("poll_version")]
        public long PollVersion { get; set; }

        /// <summary>
        /// User expired date. For a Callback column will use this column. For a ReContact this will not be used.
        /// </summary>
        [Column("expires_datetime_utc")]
        public DateTime? PollExpiresDateTimeUtc { get; set; }
        
        [Ignore]
        public DateTime? PollExpiresDateTimeLocal => PollExpiresDateTimeUtc?.ToLocalTime();

        [Column("survey_context_path")]
        public string SurveyContextFilePath { get; set; }

        [Column("user_poll_state_id")]
        public string UserPollStateId { get; set; }

        [Column("approached_datetime")]
        public DateTime? ApproachedDateTimeUtc { get; set; }

        /// <summary>
        /// Local views are marked Ignore so they are never stored; only the UTC columns are
        /// persisted.
        /// </summary>
        [Ignore]
        public DateTime?ApproachedDateTimeLocal => ApproachedDateTimeUtc?.ToLocalTime();

        /// <summary>
        /// This is an internal flag used to keep track if something is a callback or is a recontact. 
        /// Callbacks operate much differently than recontacts
        /// </summary>
        [Column("recontact_type")]
        public EReContactType ReContactType { get; set; }

        /// <summary>
        /// This is an internal column to keep track of the retry time when a recontact is within the retry time.
        /// The return date can be overriden when a user tries to send it back in the waiting / queue.
        /// </summary>
        [Column("return_datetime_utc")]
        public DateTime? RetryDateTimeUtc { get; set; }

        [Ignore]
        public DateTime?RetryDateTimeLocal => RetryDateTimeUtc?.ToLocalTime();

        [Column("address")]
        public string Address { get; set; }

        [Column("dialer_sample_type")]
        public DialerSampleType DialerSampleType { get; set; }

        [Column("country_code")]
        public string CountryCode { get; set; }

        [Column("dialer_value")]
        public string DialerValue { get; set; }

        [Column("dialer_international_value")]
        public string DialerInternationalValue { get; set; }

        [Column("client_language")]
        public string ClientLanguage { get; set; }

        #region User Added Flags
        [Column("is_recording")]
        public bool IsRecording { get; set; }

        [Column("notes")]
        public string Notes { get; set; }

        #endregion

        #region Recontact Extra Fields
        /// <summary>
        /// This used to store entire server json for things it wouldn't net to be on the table. ie. extra inner join stuff. This can't be used in 
        /// normal table stuff.
        /// </summary>
        [Column("server_json")]
        public string ServerJson { get; set; }
        #endregion
    }

}
