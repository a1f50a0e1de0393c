/*
 * Grid-based view whose content comes entirely from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    public partial class SettingsAboutView : Grid
    {
        public SettingsAboutView()
        {
            // Builds the XAML-declared children into this grid.
            InitializeComponent();
           
        }
    }
}
