/*
 * Base header-body-footer page. Its background is either a given colour or the application
 * resource colour named by a key, falling back to a default. The parameterless form uses
 * "AppBackgroundColor" with the app's default background colour.
 */
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using GarmeRia.UI.Common.Extensions;

namespace CATI.Core.UI.Pages
{
    public class CatiHeaderBodyFooterPage : HeaderBodyFooterPage
    {
        public CatiHeaderBodyFooterPage() : this("AppBackgroundColor", AppResourceConstants.APP_BACKGROUND_COLOR_DEFAULT)
        {
        }

        public CatiHeaderBodyFooterPage(Color backgroundColor)
        {
            BackgroundColor = backgroundColor;
        }

        public CatiHeaderBodyFooterPage(string colorKey, Color defaultColor)
        {
            BackgroundColor =
                Application.Current.GetResourceColor(colorKey, defaultColor);
        }
    }
}
