/*
 * Code-behind for a Grid-based view whose layout comes entirely from its compiled XAML.
 */
using CATI.Core.Resources.Fonts.CATI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsContactHomeView : Grid
    {
        public SettingsContactHomeView()
        {
            // Builds the XAML-declared children; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
