/*
 * Code-behind for a Xamarin.Forms Grid whose child views are built from XAML by
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class SettingsUserProfileView : Grid
    {
        public SettingsUserProfileView()
        {
            InitializeComponent();
        }
    }
}
