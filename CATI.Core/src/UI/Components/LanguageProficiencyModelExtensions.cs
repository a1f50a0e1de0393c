/*
 * Builds LanguageProficiencyModel display objects from a Language or an AppLanguage, and for an
 * AppLanguage fills four skill labels with translated proficiency text. Each skill level is a
 * string stored in LanguageSkills under the skill's enum name. That string is matched against the
 * Key of AppConsts.ProficiencyOptions, and the matching option's position is used to fetch its
 * Translation. A missing skill or an unmatched level is logged, gives -1, and leaves the label
 * null.
 */
using System.Linq;
using GarmeRia.Package.AuthenticationEmail.Models;

namespace CATI.Core.UI.Components
{
    public static class LanguageProficiencyModelExtensions
    {
        /// <summary>
        /// Only the culture text is filled in; the four skill display properties are not set here.
        /// </summary>
        public static LanguageProficiencyModel GetLanguageProficiencyModel(this Language l)
        {
            return new LanguageProficiencyModel()
            {
                CultureDisplay = l.LanguageName
            };
        }

        public static LanguageProficiencyModel GetLanguageProficiencyModel(this AppLanguage al)
        {
            return new LanguageProficiencyModel()
            {
                CultureDisplay = al.Name,
                UnderstandingDisplay = al.GetProficiencySkillString(LanguageSkill.Understand),
                SpokenDisplay = al.GetProficiencySkillString(LanguageSkill.Speak),
                ReadingDisplay = al.GetProficiencySkillString(LanguageSkill.Read),
                WritingDisplay = al.GetProficiencySkillString(LanguageSkill.Write),
            };
        }

        public static int GetProficiencyIndexForSkill(this AppLanguage appLang, LanguageSkill skill)
        {
            var result = -1;
            var skillName = skill.ToString();
            // The key is the enum member's name, so LanguageSkill.Read looks up the entry "Read".
            if (!appLang.LanguageSkills.ContainsKey(skill.ToString()))
            {
                GarmeRia.Core.Log.Error($"Language {appLang.LangCode} does not have skill {skillName} set");
                result = -1;
            }
            else
            {
                var skillLevel = appLang.LanguageSkills[skillName];
                // The first option whose Key equals the stored level wins, so with duplicate keys
                // the later ones are never reached.
                var translation = AppConsts.ProficiencyOptions.FirstOrDefault(opt => opt.Key.Equals(skillLevel));
                if (translation == null)
                {
                    GarmeRia.Core.Log.Error($"Unmatched skill level \"{skillLevel}\" for language \"{appLang.LangCode}\" and skill of \"{skillName}\"");
                    result = -1;
                }
                else
                {
                    // IndexOf gives that option's position in the list, which
                    // GetProficiencySkillString uses to read it back.
                    result = AppConsts.ProficiencyOptions.IndexOf(translation);
                }
            }
            return result;
        }

        public static string GetProficiencySkillString(this AppLanguage appLang, LanguageSkill skill)
        {
            var index = appLang.GetProficiencyIndexForSkill(skill);
            // The range check turns the -1 failure result into a null label instead of an
            // out-of-range access.
            if (index >= 0 && index < AppConsts.ProficiencyOptions.Count)
            {
                return AppConsts.ProficiencyOptions[index].Translation;
            }
            return null;
        }
    }
}
