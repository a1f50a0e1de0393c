/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Login
{
    public partial class LoginSetPasswordView : ContentView
    {
        public LoginSetPasswordView()
        {
            // Builds the XAML-declared content into this view.
            InitializeComponent();
        }
    }
}
