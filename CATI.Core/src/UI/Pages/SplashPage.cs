using Xamarin.Forms;

using GarmeRia.UI.PagesWithSubviews.Views;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.Common.Extensions;

namespace CATI.Core.UI.Pages
{
    // No XAML needed because there are no views that require instant binding...
    public class SplashPage : BodyPage
    {
        /// <summary>
        /// The background is set in the constructor because it must be in place before OnLoad runs.
        /// Black is used when the resource key is absent, not APP_BACKGROUND_COLOR_DEFAULT.
        /// </summary>
        public SplashPage() 
        {
            // NOTE: Ideally this is handled in the controller; but it has to be set before OnLoad is called... probably fine
            BackgroundColor = Xamarin.Forms.Application.Current.GetResourceColor(AppResourceConstants.APP_BACKGROUND_COLOR_KEY, Color.Black);
        }
    }

    /// <summary>
    /// Each life-cycle override only calls its base method. They are kept as hooks where
    /// splash-specific behaviour can be added.
    /// </summary>
    public class SplashPageController : BodyPageController
    {
        #region Life cycle
        public override void OnLoad()
        {
            base.OnLoad();
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
        }
        public override void OnBound(PageBase page)
        {
            base.OnBound(page);
        }
        public override bool OnBackButton()
        {
            return base.OnBackButton();
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        public override void OnUnload()
        {
            base.OnUnload();
        }
        #endregion
    }
}
