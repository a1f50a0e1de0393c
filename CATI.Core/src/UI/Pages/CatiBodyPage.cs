/*
 * A body-only page whose background is either a given colour or an application resource colour
 * looked up by key, with a fallback. The parameterless form uses the "AppBackgroundColor" key and
 * the app's default background colour.
 */
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using GarmeRia.UI.Common.Extensions;

namespace CATI.Core.UI.Pages
{
    public class CatiBodyPage : BodyPage
    {
        public CatiBodyPage() : this("AppBackgroundColor", AppResourceConstants.APP_BACKGROUND_COLOR_DEFAULT)
        {
        }

        public CatiBodyPage(Color backgroundColor)
        {
            BackgroundColor = backgroundColor;
        }

        public CatiBodyPage(string colorKey, Color defaultColor)
        {
            BackgroundColor =
                Application.Current.GetResourceColor(colorKey, defaultColor);
        }
    }
}
