/*
 * Code-behind for a Xamarin.Forms content view whose layout is declared in the matching XAML.
 */
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.UI.PagesWithSubviews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	public partial class LoginExistingUserView : ContentView
	{
		public LoginExistingUserView()
		{
			// Builds the XAML-declared elements, so named children exist only after this call.
			InitializeComponent();
		}
	}
}
