/*
 * Code-behind that builds this view from its XAML, compiled ahead of time by XamlCompilation.
 */
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsContactEmailView
    {
        public SettingsContactEmailView()
        {
            InitializeComponent();
        }
    }
}
