/*
 * Supplies a data template that builds an audio player view with zero margin and padding and
 * slightly rounded corners.
 */
using CATI.Core.UI.Components;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CaseLog
{
    public partial class CaseLogDetailsView : Grid
    {
        private static DataTemplate CreateAudioPlayerTemplate()
        {
            // The lambda runs each time the template is used, so every item gets its own player
            // instance.
            return new DataTemplate(() => new AudioPlayerView
            {
                Margin = new Thickness(0d, 0d),
                CornerRadius = 5f,
                Padding = new Thickness(0d, 0d)
            });
        }
    }
}
