/*
 * Constructs a Grid whose child elements are defined in companion XAML markup.
 */
using CATI.Core.UI.Pages.Settings;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
	public partial class TransferFundsMethodSelectView : Grid
    {
		public TransferFundsMethodSelectView ()
		{
			// Loads the XAML-declared children; named elements stay null until this runs.
			InitializeComponent ();
        }

    }
}
