/*
 * Code-behind for a Grid view whose content is defined in the linked XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    [XamlFilePath("UI\\Pages\\Billing\\TransferFundsMethodSelectView.xaml")]
    public partial class TransferFundsMethodSelectView : Grid
    {
        public TransferFundsMethodSelectView()
        {
            // Builds the XAML-declared children; without this call the Grid stays empty.
            InitializeComponent();
        }
    }
}
