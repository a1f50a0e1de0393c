/*
 * A Grid subview whose content is built from its XAML markup on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class EarningsTransactionSubviewCashOut : Grid
	{
		public EarningsTransactionSubviewCashOut()
		{
			InitializeComponent();
		}
	}
}
