/*
 * A Grid whose contents are defined entirely in its paired XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class SettingsUserProfileView : Grid
    {
        public SettingsUserProfileView()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
