using System.Collections.Generic;

namespace GarmeRia.Package.AuthenticationEmail.Models
{
    /// <summary>
    /// A survey language the interviewer declared in the profile, with a level for each skill.
    /// </summary>
    public class AppLanguage
    {
        /// <summary>
        /// The language's culture code, e.g. "sw".
        /// </summary>
        public string LangCode { get; set; }

        /// <summary>
        /// The language's display name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The level per skill: <see cref="LanguageSkill"/> name to <see cref="LanguageSkillProficiencyLevel"/> name.
        /// </summary>
        public Dictionary<string, string> LanguageSkills { get; set; } = new Dictionary<string, string>();
    }
}
