/*
 * A Grid-based Xamarin.Forms view whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class EarningsTransactionSubviewCredit : Grid
	{
		public EarningsTransactionSubviewCredit()
		{
			InitializeComponent();
		}
	}
}
