using GarmeRia.UI.PagesWithSubviews.Services;

namespace GarmeRia.UI.PagesWithSubviews.ViewModels
{
    /// <summary>
    /// Subview keys a view model passes to its page controller's LoadSubview.
    /// </summary>
    public static class PageType
    {
        /// <summary>The slot that shows a dialog over the whole page.</summary>
        public const int Alert = (int)PageViewType.Alert;
    }
}
