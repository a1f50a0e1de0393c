/*
 * Code-behind for a Xamarin.Forms view whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class LoadingOverlay : ContentView
    {
        public LoadingOverlay()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
