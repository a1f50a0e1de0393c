namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// How well a language skill is mastered; the name is the value stored per skill.
    /// </summary>
    public enum LanguageSkillProficiencyLevel
    {
        Beginner,
        Intermediate,
        Advanced
    }
}
