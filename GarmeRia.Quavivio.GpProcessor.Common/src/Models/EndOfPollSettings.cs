using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// What the end of a poll shows: the default end screen or the modals that take its place.
    /// </summary>
    public class EndOfPollSettings
    {
        /// <summary>
        /// True when the default end screen is not shown.
        /// </summary>
        public bool BlockDefault { get; set; }

        /// <summary>
        /// The modals shown when no contact was made.
        /// </summary>
        public List<ContactNotMadeModalInfo> ContactNotMadeModals { get; set; }

        /// <summary>
        /// True once an appointment was booked at the end of the poll.
        /// </summary>
        public bool AppointmentCompleted { get; set; }

        /// <summary>
        /// The events sent when the appointment was booked.
        /// </summary>
        public List<string> AppointmentCompletedSocketEvents { get; set; }
    }
}
