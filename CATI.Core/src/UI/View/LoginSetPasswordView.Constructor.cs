/*
 * Constructs the view by loading its layout from the XAML file it names.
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
            // Controls declared in the XAML do not exist until this call.
            InitializeComponent();
        }
    }
}
