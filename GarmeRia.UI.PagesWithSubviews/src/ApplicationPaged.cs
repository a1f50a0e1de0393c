using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews
{
    /// <summary>
    /// An application whose main page is always a <see cref="PageBase"/> driven by its controller.
    /// </summary>
    public abstract class ApplicationPaged : Application
    {
        /// <summary>
        /// Sets up the application and its first page; <paramref name="loadItems"/> are the
        /// platform's load steps.
        /// </summary>
        public abstract void InitializeApplication(ILoad[] loadItems);

        /// <summary>
        /// Shows the page that belongs to <paramref name="controller"/>; the application decides
        /// which page that is. Does nothing here.
        /// </summary>
        public virtual void LoadPage(PageBaseController controller)
        {
        }

        /// <summary>
        /// Readies <paramref name="page"/> to become the main page: the current page is hidden and
        /// its controller unloaded. Returns the page to set as <see cref="Application.MainPage"/>.
        /// </summary>
        public virtual Page LoadPage(PageBase page)
        {
            if (MainPage is PageBase current && current != page)
            {
                current.OnHide();
                current.Controller?.OnUnload();
            }

            return page;
        }
    }
}
