/*
 * Declares a dialog page on DialogCatiBase whose content comes entirely from its compiled XAML
 * markup.
 */
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogVerifyUser : DialogCatiBase
    {
        public DialogVerifyUser()
        {
            // Builds the controls declared in the paired XAML file, so named elements exist only
            // after this call.
            InitializeComponent();
        }
    }
}
