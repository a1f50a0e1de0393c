/*
 * A StackLayout whose child controls are built from its XAML markup at construction.
 */
using GarmeRia.Messaging;
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
	public partial class DeveloperRecordingView : StackLayout
	{
		public DeveloperRecordingView()
		{
			InitializeComponent ();
		}
	}
}
