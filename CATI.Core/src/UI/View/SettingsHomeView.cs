/*
 * A Grid whose child layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CATI.Core.Resources.Fonts.CATI;
using GarmeRia.UI.Common.Components;
using GarmeRia.Package.Translator;
using GarmeRia.Device;

namespace CATI.Core.UI.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsHomeView : Grid
	{


		public SettingsHomeView ()
		{
			// Builds the XAML-declared children; any x:Name fields stay null until this runs.
			InitializeComponent ();
		}

	}
}
