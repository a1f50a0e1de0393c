/*
 * Grid view whose content comes entirely from its compiled XAML; the code adds no behavior.
 */
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsAboutView : Grid
    {
        public SettingsAboutView()
        {
            // Builds the children declared in XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
