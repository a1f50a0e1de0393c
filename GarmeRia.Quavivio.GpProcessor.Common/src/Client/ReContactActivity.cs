using System;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// One resumption of a re-contact.
    /// </summary>
    public class ReContactActivity
    {
        /// <summary>
        /// When the interview was resumed.
        /// </summary>
        public DateTime? ResumeDateTimeUtc { get; set; }

        /// <summary>
        /// The interview that resumed it.
        /// </summary>
        public string UserResponseId { get; set; }
    }
}
