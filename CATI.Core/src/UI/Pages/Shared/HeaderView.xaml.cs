/*
 * Grid subclass whose content comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
	public partial class HeaderView : Grid
	{
		public HeaderView ()
		{
			// Loads the XAML-declared layout into this grid.
			InitializeComponent ();
		}
    }
}
