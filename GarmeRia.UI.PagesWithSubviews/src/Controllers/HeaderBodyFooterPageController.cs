using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Controllers
{
    /// <summary>
    /// Controller of a <see cref="Pages.HeaderBodyFooterPage"/>: a header, a body and a footer,
    /// with the loading overlay and alert slots over them.
    /// </summary>
    public class HeaderBodyFooterPageController : PageBaseController
    {
        /// <summary>
        /// The view in the header slot.
        /// </summary>
        public View Header => GetSubview((int)PageViewType.Header);

        /// <summary>
        /// The view in the footer slot.
        /// </summary>
        public View Footer => GetSubview((int)PageViewType.Footer);
    }
}
