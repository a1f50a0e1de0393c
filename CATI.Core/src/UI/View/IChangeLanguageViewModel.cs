/*
 * Contract for a view model that lets the user pick an app language, start an update, and return
 * to the user profile.
 */
using GarmeRia.Package.Translator;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CATI.Core.UI.View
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
