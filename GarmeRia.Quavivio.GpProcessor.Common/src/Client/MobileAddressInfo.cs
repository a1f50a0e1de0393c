namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The address nearest to the device that LocVox found for a respondent.
    /// </summary>
    public class MobileAddressInfo
    {
        /// <summary>
        /// The address as text.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The respondent's guid.
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// The interviewer's role in the survey.
        /// </summary>
        public long SurveyUserRoleId { get; set; }
    }
}
