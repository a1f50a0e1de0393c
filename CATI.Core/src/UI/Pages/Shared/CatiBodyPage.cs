/*
 * A body page whose background colour is either given directly or looked up in application
 * resources, and a controller for such pages. On load, the controller adds a loading overlay
 * subview and then a starting body view if a subclass supplies one.
 */
using System;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class CatiBodyPage : BodyPage
    {
        /// <summary>
        /// Reads the AppBackgroundColor resource, with the default constant as the fallback colour.
        /// </summary>
        public CatiBodyPage() : this(
     "AppBackgroundColor",
     AppResourceConstants.APP_BACKGROUND_COLOR_DEFAULT)
        {
        }

        public CatiBodyPage(Color backgroundColor)
        {
            BackgroundColor = backgroundColor;
        }

        public CatiBodyPage(string colorKey, Color defaultColor)
        {
            BackgroundColor = Application.Current.GetResourceColor(colorKey, defaultColor);
        }
    }

    public class CatiBodyPageController : BodyPageController
    {
        private readonly IViewFactory _viewFactory;
        public CatiBodyPageController(IInversionOfControl ioc)
        {
            if (ioc == null)
                throw new ArgumentNullException(nameof(ioc));

            // The view factory is resolved once here; a null ioc throws before any lookup.
            _viewFactory = ioc.Get<IViewFactory>();
        }

        public override void OnLoad()
        {
            base.OnLoad();

            // Load Loading Indicator
            var loadingOverlay = new LoadingOverlay();
            // The overlay is registered as a subview under the LoadingOverlay page view type,
            // after base.OnLoad and before any body.
            LoadSubview((int)PageViewType.LoadingOverlay, loadingOverlay);

            View view = StartingBody();
            if (view != null)
            {
                LoadBody(view);
            }
        }

        /// <summary>
        /// Returns null in this class, so OnLoad loads no body unless a subclass overrides this.
        /// </summary>
        public virtual View StartingBody()
        {
            return null;
        }
    }
}
