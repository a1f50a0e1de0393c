/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlFilePath("UI/View/LoginSetPasswordView.xaml")]
    public partial class LoginSetPasswordView : ContentView
    {
        public LoginSetPasswordView()
        {
            // Builds the XAML-declared children; without it the view stays empty.
            InitializeComponent();
        }
    }
}
