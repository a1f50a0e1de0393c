/*
 * Xamarin.Forms Grid whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    public partial class EarningsTransactionView : Grid
    {
        public EarningsTransactionView()
        {
            // Builds the XAML-declared children.
            InitializeComponent();
        }
    }
}
