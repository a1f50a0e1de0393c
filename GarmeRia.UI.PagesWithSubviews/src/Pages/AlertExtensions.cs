using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// Dialogs over a page: one view at a time in the page's alert slot, loaded through the page's
    /// controller so that a dialog's view model gets the page like any other subview.
    /// </summary>
    public static class AlertExtensions
    {
        /// <summary>
        /// Shows a view as a dialog over the whole page, in place of any dialog shown before.
        /// </summary>
        public static void ShowCustomAlert(this PageBase page, View view)
        {
            page.Controller.LoadSubview((int)PageViewType.Alert, view);
        }

        /// <summary>
        /// Closes the dialog shown over the page.
        /// </summary>
        public static void HideAlert(this PageBase page)
        {
            page.Controller.LoadSubview((int)PageViewType.Alert, null);
        }

        /// <summary>
        /// Closes the dialog shown over the page the application shows now.
        /// </summary>
        public static void HideAlert(this IViewFactory viewFactory)
        {
            (Application.Current?.MainPage as PageBase)?.HideAlert();
        }

        /// <summary>
        /// Whether a dialog is shown over the page.
        /// </summary>
        public static bool HasAlert(this PageBase page)
        {
            return page.Controller?.GetSubview((int)PageViewType.Alert) != null;
        }
    }
}
