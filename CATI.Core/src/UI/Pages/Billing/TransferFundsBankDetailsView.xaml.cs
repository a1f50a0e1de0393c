/*
 * Grid-based view whose child layout is declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class TransferFundsBankDetailsView : Grid
	{
		public TransferFundsBankDetailsView()
		{
			// Loads the XAML-declared children into this grid.
			InitializeComponent();
		}
	}
}
