namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The texts read to a respondent on a call-back, in one language.
    /// </summary>
    public class VerificationResource
    {
        /// <summary>The introduction.</summary>
        public string introductionText { get; set; }

        /// <summary>The identity check.</summary>
        public string confirmationText { get; set; }
    }
}
