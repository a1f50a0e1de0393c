/*
 * Editable row for one language's proficiencies in a profile form: a culture index plus four
 * proficiency indices for understanding, speaking, reading and writing. Each setter raises change
 * notices for the display text, text colour and IsEntryFilled that depend on it. The override
 * reacts to the IsEntryFilled notice by asking the owning view model to recheck the form. The
 * culture index resolves through the view model's AvailableLanguages, and proficiency indices
 * resolve through AppConsts.ProficiencyOptions.
 */
using System;
using CATI.Core.UI.Pages.Login;
using GarmeRia.UI.Common.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    public class LanguageProficiencyEditableModel : NotifyBase, ILanguageProficiency
    {
        private ProfileInfoLanguagesViewModel _view;
        private bool _isEditable;
        private string _culture;
        private int _cultureIndex;
        private string _cultureDisplay;
        /// <summary>
        /// A value of -1 means nothing is chosen yet. _cultureIndex has no initializer, so it
        /// starts at 0.
        /// </summary>
        private int _understandingProficiency = -1;
        private int _spokenProficiency = -1;
        private int _readingProficiency = -1;
        private int _writingProficiency = -1;
        
        public LanguageProficiencyEditableModel(ProfileInfoLanguagesViewModel viewModel)
        {
            _view = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        /// <summary>
        /// Only the IsEntryFilled name leads to a validity check; every other property name is
        /// ignored here.
        /// </summary>
        public override void OnPropertyHasChanged(string propertyName)
        {
            if (propertyName == nameof(IsEntryFilled))
            {
                _view.CheckFormValidity();
            }
        }

        /// <summary>
        /// Every index must be 0 or more; for example, culture 2, understanding 0, spoken 1,
        /// reading 3 and writing -1 gives false.
        /// </summary>
        public bool IsEntryFilled =>
           CultureIndex >= 0 && UnderstandingProficiency >= 0 && SpokeProficiency >= 0 && ReadingProficiency >= 0 && WritingProficiency >= 0;

        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        public string Culture
        {
            get => _culture;
            set
            {
                if (SetProperty(ref _culture, value))
                {
                    // CultureTextColor is derived from _culture, so it is re-announced whenever
                    // the culture changes.
                    NotifyWatchers(nameof(CultureTextColor));
                }
            }
        }

        public Color CultureTextColor => string.IsNullOrEmpty(_culture) ? AppResourceConstants.PrimaryGray : AppResourceConstants.PrimaryBlack;

        public int CultureIndex
        {
            get => _cultureIndex;
            set
            {
                var changed = SetProperty(ref _cultureIndex, value);
                if (changed)
                {
                    NotifyWatchers(nameof(IsEntryFilled));
                }

                // The lookup also runs when the index is unchanged but no culture is set yet. For
                // example, setting 0 on a fresh editable row still fills Culture from
                // AvailableLanguages[0]. Nothing is resolved while IsEditable is false.
                if ((changed || string.IsNullOrEmpty(_culture)) && IsEditable)
                {
                    if (_cultureIndex < 0)
                    {
                        Culture = null;
                        CultureDisplay = null;
                    }
                    else
                    {
                        // No upper bound is checked, so the index must be below the
                        // AvailableLanguages count.
                        Culture = _view.AvailableLanguages[_cultureIndex].Culture;
                        CultureDisplay = _view.AvailableLanguages[_cultureIndex].FullName;
                    }
                }
            }
        }

        public string CultureDisplay
        {
            get
            {
                // The fallback order is: no culture gives the select prompt, a culture without a
                // display name gives the culture code itself, and otherwise the stored name is
                // returned.
                if (string.IsNullOrEmpty(_culture))
                {
                    return QuickTranslate.CommonSelect;
                }

                if (string.IsNullOrEmpty(_cultureDisplay))
                {
                    return _culture;
                }

                return _cultureDisplay;
            }
            set => SetProperty(ref _cultureDisplay, value);
        }

        public int UnderstandingProficiency
        {
            get => _understandingProficiency;
            set
            {
                // The display text, the colour and IsEntryFilled all depend on this index, so each
                // is re-announced.
                if (SetProperty(ref _understandingProficiency, value))
                {
                    NotifyWatchers(nameof(UnderstandingDisplay));
                    NotifyWatchers(nameof(UnderstandingTextColor));
                    NotifyWatchers(nameof(IsEntryFilled));
                }
            }
        }

        public string UnderstandingDisplay
        {
            get
            {
                // A null ProficiencyOptions counts as 0 entries, so every index then shows the
                // prompt. With 4 options, index 4 shows the prompt and index 2 shows the third
                // option's Key.
                if (_understandingProficiency < 0 ||
                    _understandingProficiency >= (AppConsts.ProficiencyOptions?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }

                return AppConsts.ProficiencyOptions[_understandingProficiency].Key;
            }
        }

        /// <summary>
        /// Black is used only for the same index range the display getter accepts; anything else is
        /// gray.
        /// </summary>
        public Color UnderstandingTextColor =>
            _understandingProficiency >= 0 && _understandingProficiency < (AppConsts.ProficiencyOptions?.Count ?? 0) ? AppResourceConstants.PrimaryBlack : AppResourceConstants.PrimaryGray;


        public int SpokeProficiency
        {
            get => _spokenProficiency;
            set
            {
                // Uses the same notify pattern as understanding, here for the spoken fields.
                if (SetProperty(ref _spokenProficiency, value))
                {
                    NotifyWatchers(nameof(SpokenDisplay));
                    NotifyWatchers(nameof(SpokenTextColor));
                    NotifyWatchers(nameof(IsEntryFilled));
                }
            }
        }

        public string SpokenDisplay
        {
            get
            {
                if (_spokenProficiency < 0 ||
                    _spokenProficiency >= (AppConsts.ProficiencyOptions?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }

                return AppConsts.ProficiencyOptions[_spokenProficiency].Key;
            }
        }

        public Color SpokenTextColor =>
            _spokenProficiency >= 0 && _spokenProficiency < (AppConsts.ProficiencyOptions?.Count ?? 0) ? AppResourceConstants.PrimaryBlack : AppResourceConstants.PrimaryGray;


        public int ReadingProficiency
        {
            get => _readingProficiency;
            set
            {
                // Uses the same pattern for the reading display, colour and IsEntryFilled.
                if (SetProperty(ref _readingProficiency, value))
                {
                    NotifyWatchers(nameof(ReadingDisplay));
                    NotifyWatchers(nameof(ReadingTextColor));
                    NotifyWatchers(nameof(IsEntryFilled));
                }
            }
        }

        public string ReadingDisplay
        {
            get
            {
                if (_readingProficiency < 0 ||
                    _readingProficiency >= (AppConsts.ProficiencyOptions?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }

                return AppConsts.ProficiencyOptions[_readingProficiency].Key;
            }
        }

        public Color ReadingTextColor =>
            _readingProficiency >= 0 && _readingProficiency < (AppConsts.ProficiencyOptions?.Count ?? 0) ? AppResourceConstants.PrimaryBlack : AppResourceConstants.PrimaryGray;

        public int WritingProficiency
        {
            get => _writingProficiency;
            set
            {
                // Uses the same pattern for the writing display, colour and IsEntryFilled.
                if (SetProperty(ref _writingProficiency, value))
                {
                    NotifyWatchers(nameof(WritingDisplay));
                    NotifyWatchers(nameof(WritingTextColor));
                    NotifyWatchers(nameof(IsEntryFilled));
                }
            }
        }

        public string WritingDisplay
        {
            get
            {
                if (_writingProficiency < 0 ||
                    _writingProficiency >= (AppConsts.ProficiencyOptions?.Count ?? 0))
                {
                    return QuickTranslate.CommonSelect;
                }

                return AppConsts.ProficiencyOptions[_writingProficiency].Key;
            }
        }

        public Color WritingTextColor =>
            _writingProficiency >= 0 && _writingProficiency < (AppConsts.ProficiencyOptions?.Count ?? 0) ? AppResourceConstants.PrimaryBlack : AppResourceConstants.PrimaryGray;
    }
}
