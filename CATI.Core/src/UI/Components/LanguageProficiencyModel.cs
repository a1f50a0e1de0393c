/*
 * Display-only language proficiency row holding five ready-made strings: the language name and
 * four proficiency labels. Each is set directly and reported through SetProperty. There is no
 * index lookup, colour or completeness check as in the editable model.
 */
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Components
{
    public class LanguageProficiencyModel : NotifyBase, ILanguageProficiency
    {
        private string _cultureDisplay;
        private string _understandingDispaly;
        private string _spokenDisplay;
        private string _readingDisplay;
        private string _writingDisplay;


        public string CultureDisplay
        {
            get => _cultureDisplay;
            set => SetProperty(ref _cultureDisplay, value);
        }

        public string UnderstandingDisplay
        {
            get => _understandingDispaly;
            set => SetProperty(ref _understandingDispaly, value);
        }

        public string SpokenDisplay
        {
            get => _spokenDisplay;
            set => SetProperty(ref _spokenDisplay, value);
        }

        public string ReadingDisplay
        {
            get => _readingDisplay;
            set => SetProperty(ref _readingDisplay, value);
        }

        public string WritingDisplay
        {
            get => _writingDisplay;
            set => SetProperty(ref _writingDisplay, value);
        }
    }
}
