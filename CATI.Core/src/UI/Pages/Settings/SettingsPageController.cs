/*
 * Hosts the settings screens, starting the body with the settings home view. Every subview load
 * with key 1 also adjusts the footer to match. The home view keeps or installs the view from
 * FooterViewModel, and any other view gets the back footer unless one is already there. Nothing is
 * swapped while no footer exists.
 */
using CATI.Core.UI.Pages.Shared;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.Device.Services;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;
        private readonly ILocationService _locationService;

        public SettingsPageController(IInversionOfControl ioc, IViewFactory viewFactory) : base(ioc)
        {
            _viewFactory = viewFactory;
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override View StartingBody()
        {
            return _viewFactory.GetView<SettingsHomeViewModel>();
        }

        public override void LoadSubview(int key, View view)
        {
            base.LoadSubview(key, view);
            // Only key 1 triggers footer changes; any other key returns right after the base load.
            if (key != 1)
            {
                return;
            }
            var viewType = view.GetType();
            var footerType = Footer?.GetType();
            if (footerType == null)
            {
                return;
            }
            if (viewType == typeof(SettingsHomeView))
            {
                if (footerType != typeof(FooterViewModel))
                {
                    var footer = _viewFactory.GetView<FooterViewModel>();
                    LoadSubview((int)PageViewType.Footer, footer);
                }
                return;
            }
            // The back footer is already showing, so reloading it is skipped.
            if (footerType == typeof(FooterBackView))
            {
                return;
            }

            var back = _viewFactory.GetView<FooterBackViewModel>();
            LoadSubview((int)PageViewType.Footer, back);
        }
    }
}
