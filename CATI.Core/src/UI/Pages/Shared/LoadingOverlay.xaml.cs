/*
 * Code-behind for a XAML-compiled Xamarin.Forms ContentView whose constructor only loads its
 * markup.
 */
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingOverlay : Xamarin.Forms.ContentView
    {
        public LoadingOverlay()
        {
            InitializeComponent();
        }
    }
}
