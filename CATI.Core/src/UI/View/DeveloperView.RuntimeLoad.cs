/*
 * Builds this Grid's content at runtime from the DeveloperView XAML, then links the inner grid
 * named in that markup to a field.
 */
using GarmeRia.UI.Common.Components.Container;
using GarmeRia.Package.Translator;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	[XamlFilePath("UI/View/DeveloperView.xaml")]
	public partial class DeveloperView : Grid
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")] private global::Xamarin.Forms.Grid DeveloperGridView;
		
		private void __InitComponentRuntime ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::CATI.Core.UI.View.DeveloperView));
			// Must run after LoadFromXaml, because the named element exists only once the markup
			// has been loaded into this view.
			DeveloperGridView = this.FindByName<global::Xamarin.Forms.Grid> ("DeveloperGridView");
		}
	}
}
