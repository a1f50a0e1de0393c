using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// A page with a header above and a footer below its body; the loading overlay and the alert
    /// lie over all three.
    /// </summary>
    public class HeaderBodyFooterPage : PageBase
    {
        /// <summary>
        /// Builds the header, body and footer rows and the two slots over them.
        /// </summary>
        public HeaderBodyFooterPage()
        {
            SlotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            SlotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            SlotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            AddSlot((int)PageViewType.Header, 0, 1);
            AddSlot((int)PageViewType.Body, 1, 1);
            AddSlot((int)PageViewType.Footer, 2, 1);
            AddSlot((int)PageViewType.LoadingOverlay, 0, 3);
            AddSlot((int)PageViewType.Alert, 0, 3);
        }
    }
}
