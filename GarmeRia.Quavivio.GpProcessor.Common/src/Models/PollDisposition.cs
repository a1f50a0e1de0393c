namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// An outcome the interviewer can give an interview, in one language.
    /// </summary>
    public class PollDisposition
    {
        /// <summary>The disposition id.</summary>
        public long Id { get; set; }

        /// <summary>The poll id.</summary>
        public long PollId { get; set; }

        /// <summary>The text shown.</summary>
        public string DispositionText { get; set; }

        /// <summary>The state the interview takes, e.g. "Refusal".</summary>
        public string PollState { get; set; }

        /// <summary>True when the interviewer must add a comment.</summary>
        public bool RequireComment { get; set; }

        /// <summary>The language of the text.</summary>
        public string Language { get; set; }

        /// <summary>The demographic set with it, if any.</summary>
        public string DemographicName { get; set; }

        /// <summary>The demographic's value.</summary>
        public string DemographicValue { get; set; }
    }
}
