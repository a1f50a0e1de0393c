/*
 * Code-behind for a XAML-defined grid view whose constructor just builds the markup layout.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class SettingsContactCallView : Grid
    {
        public SettingsContactCallView()
        {
            // Loads the XAML children; without it the grid stays empty.
            InitializeComponent();

        }
    }
}
