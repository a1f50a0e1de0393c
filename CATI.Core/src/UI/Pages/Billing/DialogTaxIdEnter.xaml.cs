/*
 * A StackLayout view whose children come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogTaxIdEnter : StackLayout
	{
		public DialogTaxIdEnter()
		{
			// Builds the children declared in XAML; without this call the layout stays empty.
			InitializeComponent();
		}
	}
}
