/*
 * Grid view whose layout comes from its paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.EnumeratorStats {
    public partial class StatsProjectWeekView : Grid {
    
        public StatsProjectWeekView() {
            // Loads the XAML-declared children before the view is used.
            InitializeComponent();
        }
    }
}
