/*
 * Builds the dialog's controls from its XAML markup when constructed.
 */
namespace CATI.Core.UI.Pages.Billing
{
    public partial class DialogConfirmCashOut
    {
        public DialogConfirmCashOut()
        {
            this.InitializeComponent();
        }
    }
}
