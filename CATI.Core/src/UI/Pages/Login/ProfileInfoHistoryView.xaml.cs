/*
 * Code-behind for a Xamarin.Forms view whose content is defined in its XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    public partial class ProfileInfoHistoryView : ContentView
    {
        public ProfileInfoHistoryView()
        {
            // Loads the XAML-declared controls into this view.
            InitializeComponent();
        }
    }
}
