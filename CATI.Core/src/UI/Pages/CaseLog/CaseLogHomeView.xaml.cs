/*
 * Code-behind for a Grid whose layout is defined in XAML markup.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CaseLog
{
    public partial class CaseLogHomeView : Grid
    {
        public CaseLogHomeView()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
