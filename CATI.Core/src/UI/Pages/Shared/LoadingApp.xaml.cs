/*
 * A Grid whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingApp : Grid
	{
		public LoadingApp()
		{
			// Builds the children declared in the paired XAML.
			InitializeComponent();
		}
	}
}
