/*
 * Pairs a survey language with separate proficiency levels for understanding, speaking, reading
 * and writing.
 */
using GarmeRia.Package.Survey.Models;

namespace CATI.Core.Models
{
    public class LanguageProficiency
    {
        public SurveyLanguage Language { get; set; }

        public Proficiency UnderstandingProficiency { get; set; }

        public Proficiency SpokenProficiency { get; set; }

        public Proficiency ReadingProficiency { get; set; }

        public Proficiency WrittenProficiency { get; set; }
    }
}
