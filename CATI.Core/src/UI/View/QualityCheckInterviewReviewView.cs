/*
 * Grid-based Xamarin.Forms view whose constructor only runs InitializeComponent.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
	public partial class QualityCheckInterviewReviewView : Grid
	{
		public QualityCheckInterviewReviewView()
		{
			// In Xamarin.Forms this loads the view's XAML-declared layout into this Grid.
			InitializeComponent();
		}
	}
}
