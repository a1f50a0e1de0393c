/*
 * StackLayout control whose content comes entirely from its compiled XAML.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.Resources.Fonts.CATI;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ChangeLanguageButton : StackLayout
    {

        public ChangeLanguageButton()
        {
            // Builds the XAML-declared children; without it the layout stays empty.
            InitializeComponent();
        }
    }
}
