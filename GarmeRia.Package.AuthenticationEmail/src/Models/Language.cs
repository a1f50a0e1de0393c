namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// A language the interviewer's teams assigned to them.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// The language's display name.
        /// </summary>
        public string LanguageName { get; set; }
    }
}
