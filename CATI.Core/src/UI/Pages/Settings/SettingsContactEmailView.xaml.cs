/*
 * Code-behind for a Grid view whose content is declared in XAML compiled at build time; it adds no
 * behaviour of its own.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.Resources.Fonts.CATI;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsContactEmailView : Grid
    {
        public SettingsContactEmailView()
        {
            // Builds the children declared in the XAML; without this call the Grid stays empty.
            InitializeComponent();
        }
    }
}
