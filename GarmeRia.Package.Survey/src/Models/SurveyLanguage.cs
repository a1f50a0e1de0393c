namespace GarmeRia.Package.Survey.Models
{
    /// <summary>
    /// A language surveys can be taken in.
    /// </summary>
    public class SurveyLanguage
    {
        /// <summary>The language id.</summary>
        public long Id { get; set; }

        /// <summary>The culture, e.g. "en".</summary>
        public string Culture { get; set; }

        /// <summary>The language's name.</summary>
        public string FullName { get; set; }
    }
}
