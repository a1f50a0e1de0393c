/*
 * Code-behind for a Frame-based audio player whose constructor only builds the content declared in
 * XAML.
 */
using CATI.Core.Resources.Fonts;
using GarmeRia.UI.Common.Resources.Fonts;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace CATI.Core.UI.Components
{
	public partial class AudioPlayerView : Frame
    {
		public AudioPlayerView()
		{
			InitializeComponent();
		}
	}
}
