/*
 * Code-behind for a Xamarin.Forms Grid whose content is declared in its paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.EnumeratorStats
{
#pragma warning disable CS0612
    public partial class StatsProjectDetailsView : global::Xamarin.Forms.Grid
#pragma warning restore CS0612
    {
        public StatsProjectDetailsView()
        {
            // Loads the XAML layout; named elements stay null until this call returns.
            InitializeComponent ();
        }
    }
}
