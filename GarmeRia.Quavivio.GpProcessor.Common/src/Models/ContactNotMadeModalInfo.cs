namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A modal shown at the end of a poll when no contact was made, with the scheduling of one
    /// more attempt.
    /// </summary>
    public class ContactNotMadeModalInfo
    {
        /// <summary>The modal's title.</summary>
        public string Title { get; set; }

        /// <summary>The modal's text.</summary>
        public string Info { get; set; }

        /// <summary>An image shown in the modal.</summary>
        public string ImageUrl { get; set; }

        /// <summary>The title of the scheduling part.</summary>
        public string ScheduleNextSmsTitle { get; set; }

        /// <summary>The text of the scheduling part.</summary>
        public string ScheduleNextSmsInfo { get; set; }

        /// <summary>How the date is shown.</summary>
        public string ScheduleNextSmsDateFormat { get; set; }

        /// <summary>How the time is shown.</summary>
        public string ScheduleNextSmsTimeFormat { get; set; }

        /// <summary>The days ahead the next attempt may be set.</summary>
        public int ScheduleNextSmsCallbackPeriod { get; set; }

        /// <summary>True when one more attempt is scheduled.</summary>
        public bool ScheduleNextSms { get; set; }

        /// <summary>The default time of the next attempt ("HH:mm").</summary>
        public string ScheduleNextSmsTime { get; set; }

        /// <summary>The time zone of the default time.</summary>
        public string ScheduleNextSmsTimeZoneId { get; set; }

        /// <summary>True when the respondent's date is asked too.</summary>
        public bool ScheduleNextSmsIncludeRespondentDate { get; set; }
    }
}
