/*
 * Code-behind for a Xamarin.Forms ContentView whose constructor only loads its layout from XAML.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.UI.Common.Resources.Fonts;
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
	public partial class LoginHomeView : ContentView
	{
		public LoginHomeView()
		{
			// Builds the controls declared in markup; without this call the view renders empty.
			InitializeComponent();
		}
	}
}
