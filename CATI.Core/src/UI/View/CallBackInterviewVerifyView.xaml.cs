using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.View
{
	/// <summary>
	/// View for the CallBack Interview Verify screen.
	/// Displays the verification prompt with continue and do-not-match actions.
	/// </summary>
	[XamlFilePath("UI/View/CallBackInterviewVerifyView.xaml")]
	public partial class CallBackInterviewVerifyView : Grid
	{
		public CallBackInterviewVerifyView ()
		{
			// Loads the markup; its bindings resolve only once a BindingContext exposing Poll,
			// PromptHtml and the commands is set.
			InitializeComponent ();
		}
	}
}
