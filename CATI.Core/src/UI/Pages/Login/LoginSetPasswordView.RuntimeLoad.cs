/*
 * Builds the view from its XAML at runtime by calling LoadFromXaml with this instance and the
 * LoginSetPasswordView type.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSetPasswordView : ContentView
    {
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LoginSetPasswordView));
        }
    }
}
