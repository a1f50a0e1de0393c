using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.EnumeratorStats
{
    /// <summary>
    /// Statistics host page with a white background. The footer hides its tab, so no body of it is
    /// built.
    /// </summary>
    public class StatsPage : CatiHeaderBodyFooterPage
    {
        /// <summary>
        /// Creates the empty statistics page.
        /// </summary>
        public StatsPage() : base(Color.White)
        {
        }
    }
}
