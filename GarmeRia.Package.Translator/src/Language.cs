namespace GarmeRia.Package.Translator
{
    /// <summary>
    /// A language the app can be shown in, as the server lists it and the translator stores it.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Creates an empty language, filled in by a deserializer or a database read.
        /// </summary>
        public Language()
        {
        }

        /// <summary>
        /// Copies another language's values.
        /// </summary>
        public Language(Language other)
        {
            Culture = other.Culture;
            FlowDirection = other.FlowDirection;
            FullName = other.FullName;
            LanguageName = other.LanguageName;
        }

        /// <summary>
        /// The culture code, for example "en" or "pt-BR".
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// "ltr" or "rtl".
        /// </summary>
        public string FlowDirection { get; set; }

        /// <summary>
        /// The name shown to the user, for example "English (United States)".
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// The language's own name for itself.
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// The name a language list shows: <see cref="FullName"/>.
        /// </summary>
        public string DisplayName => FullName;
    }
}
