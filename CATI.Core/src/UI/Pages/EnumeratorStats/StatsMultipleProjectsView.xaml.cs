/*
 * Code-behind for a Grid whose layout is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.EnumeratorStats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsMultipleProjectsView : Grid
    {
        public StatsMultipleProjectsView()
        {
            // Builds the XAML-declared child elements; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
