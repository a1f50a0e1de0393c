using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The text sent to the respondent and its metadata (LOI, ResponseCount, PollState).
    /// </summary>
    public class OutboundMessageContent
    {
        /// <summary>
        /// The question text with its tags filled in.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Figures about the interview, e.g. "LOI" and "ResponseCount".
        /// </summary>
        public Dictionary<string, string> MetaData { get; set; }
    }
}
