using GarmeRia.UI.PagesWithSubviews.Controllers;

namespace CATI.Core.UI.Pages.EnumeratorStats
{
    /// <summary>
    /// Controller of the statistics page. The footer hides the Stats tab and no statistics body
    /// exists, so the page it drives stays empty.
    /// </summary>
    public class StatsPageController : HeaderBodyFooterPageController
    {
    }
}
