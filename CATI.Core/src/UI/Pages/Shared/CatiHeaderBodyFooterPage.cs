/*
 * Page base that sets its background colour directly or from an application resource found by key,
 * using a given default colour when the lookup does not supply one.
 */
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class CatiHeaderBodyFooterPage : HeaderBodyFooterPage
    {
        /// <summary>
        /// The parameterless constructor looks up the "AppBackgroundColor" resource and falls back
        /// to the app's default background constant.
        /// </summary>
        public CatiHeaderBodyFooterPage() : this("AppBackgroundColor",
            AppResourceConstants.APP_BACKGROUND_COLOR_DEFAULT)
        {
        }

        public CatiHeaderBodyFooterPage(Color backgroundColor)
        {
            BackgroundColor = backgroundColor;
        }

        public CatiHeaderBodyFooterPage(string colorKey, Color defaultColor)
        {
            BackgroundColor = Application.Current.GetResourceColor(colorKey, defaultColor);
        }
    }
}
