/*
 * Code-behind for a Grid whose content is declared in compiled XAML.
 */
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsContactHomeView : Grid
	{
		public SettingsContactHomeView()
		{
			// Builds the XAML-declared children; without it the grid stays empty.
			InitializeComponent();
		}
	}
}
