/*
 * Contract for a language-change view model: an integer selection index beside an observable
 * AppLanguages list, update and back commands, and the CanUpdate and LanguageUpdated flags.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Shared
{
    public interface IChangeLanguageViewModel
    {
        int SelectedLanguageIndex { get; set; }
        ObservableCollection<Language> AppLanguages { get; }
        ICommand StartUpdate { get; }
        bool CanUpdate { get; }
        bool LanguageUpdated { get; }
        ICommand BackToUserProfile { get; }
    }
}
