/*
 * Code-behind for a XAML view compiled at build time; the constructor builds its markup-defined
 * UI.
 */
using Xamarin.Forms.Xaml;


namespace CATI.Core.UI.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginExistingUserView
    {
        public LoginExistingUserView()
        {
            InitializeComponent();
        }
    }
}
