namespace GarmeRia.Package.Survey.Messaging
{
    /// <summary>
    /// Names shared by the app and the survey page's scripts.
    /// </summary>
    public static class SurveyStringConstants
    {
        /// <summary>
        /// The script variable that holds the survey language's translations.
        /// </summary>
        public const string LANG_KEY = "surveyTranslations";
    }
}
