/*
 * Code-behind for a dialog derived from DialogCatiBase whose layout comes from the attributed XAML
 * file.
 */
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
	[XamlFilePathAttribute ("UI/Dialog/InterviewChangeLanguageDialog.xaml")]
	public partial class InterviewChangeLanguageDialog : DialogCatiBase
	{
		public InterviewChangeLanguageDialog()
		{
			// Builds the XAML-declared controls; they are unavailable until this runs.
			InitializeComponent();
		}
	}
}
