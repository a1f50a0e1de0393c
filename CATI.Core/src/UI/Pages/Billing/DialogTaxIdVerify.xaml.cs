/*
 * Code-behind for the XAML stack layout that the dialog model shows as its verify screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    public partial class DialogTaxIdVerify : StackLayout
    {
        public DialogTaxIdVerify()
        {
            InitializeComponent();
        }
    }
}
