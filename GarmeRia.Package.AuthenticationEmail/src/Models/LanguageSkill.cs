namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// The skills rated for each survey language; the name is the key in
    /// <see cref="AppLanguage.LanguageSkills"/>.
    /// </summary>
    public enum LanguageSkill
    {
        Understand,
        Speak,
        Read,
        Write
    }
}
