namespace GarmeRia.Package.Survey
{
    /// <summary>
    /// Debug switches of the survey package.
    /// </summary>
    public static class SurveyConfig
    {
        /// <summary>
        /// The file each shown question's page is written to while WriteHtmlFile is on.
        /// </summary>
        public const string HtmlFileName = "survey.html";

        /// <summary>
        /// Whether each shown question's page is written to HtmlFileName.
        /// </summary>
        public static bool WriteHtmlFile { get; private set; }

        /// <summary>
        /// Whether the answers are shown with the questions.
        /// </summary>
        public static bool ShowAnswers { get; private set; }

        /// <summary>
        /// Turns writing the page file on or off.
        /// </summary>
        public static void SetWriteHtmlFile(bool value)
        {
            WriteHtmlFile = value;
        }

        /// <summary>
        /// Turns showing the answers on or off.
        /// </summary>
        public static void SetShowAnswers(bool value)
        {
            ShowAnswers = value;
        }
    }
}
