/*
 * Code-behind for a Grid whose content is loaded from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : Grid
    {
        public HeaderView()
        {
            // Loads the XAML-declared children into this grid.
            InitializeComponent();
        }
    }
}
