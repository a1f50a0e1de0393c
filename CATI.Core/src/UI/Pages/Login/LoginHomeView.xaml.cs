/*
 * Code-behind for a Xamarin.Forms view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginHomeView : ContentView
    {
        public LoginHomeView()
        {
            // Creates the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
