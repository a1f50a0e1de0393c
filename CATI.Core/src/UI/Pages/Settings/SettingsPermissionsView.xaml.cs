/*
 * Code-behind for a Grid whose content is declared in build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SettingsPermissionsView : Grid
	{
		public SettingsPermissionsView ()
		{
			// Builds the XAML-declared children; skipping it leaves the grid empty.
			InitializeComponent ();
		}
	}
}
