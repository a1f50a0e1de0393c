namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// The result of an interview's quality checks: whether one failed, and the warning to show.
    /// </summary>
    public class SurveyQualityCheckState
    {
        /// <summary>
        /// Whether a quality check failed.
        /// </summary>
        public bool QualityCheckFailed { get; set; }

        /// <summary>
        /// The title of the warning shown to the interviewer.
        /// </summary>
        public string WarningTitle { get; set; }

        /// <summary>
        /// The text of the warning shown to the interviewer.
        /// </summary>
        public string WarningMessage { get; set; }
    }
}
