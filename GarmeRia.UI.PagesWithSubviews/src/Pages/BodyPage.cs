using GarmeRia.UI.PagesWithSubviews.Services;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// A page with a body only; the loading overlay and the alert lie over it.
    /// </summary>
    public class BodyPage : PageBase
    {
        /// <summary>
        /// Builds the body, loading overlay and alert slots in one cell.
        /// </summary>
        public BodyPage()
        {
            AddSlot((int)PageViewType.Body, 0, 1);
            AddSlot((int)PageViewType.LoadingOverlay, 0, 1);
            AddSlot((int)PageViewType.Alert, 0, 1);
        }
    }
}
