/*
 * Grid view with XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	public partial class TasksHomeView : Grid
	{
		public TasksHomeView ()
		{
			// Builds the XAML-declared children.
			InitializeComponent ();
		}
	}
}
