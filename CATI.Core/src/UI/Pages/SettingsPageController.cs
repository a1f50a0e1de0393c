/*
 * Controls the settings page, which starts on settings home. Each time a view loads under key 1,
 * it replaces the footer so that settings home and all other views get different footers.
 */
using System;
using CATI.Core.Services;
using CATI.Core.UI.ViewModels;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Authentication;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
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

        public override Xamarin.Forms.View StartingBody()
        {
            return _viewFactory.GetView<SettingsHomeViewModel>();
        }

        public override void LoadSubview(int key, Xamarin.Forms.View view)
        {
            base.LoadSubview(key, view);
            // Only loads under key 1 trigger footer changes. Loading the footer re-enters this
            // method under PageViewType.Footer's key.
            if (key == 1)
            {
                Type viewType = view.GetType();
                Type footerType = Footer?.GetType();
                // With no footer loaded yet, nothing is replaced.
                if (footerType != null)
                {
                    if (viewType == typeof(UI.View.SettingsHomeView))
                    {
                        // Settings home gets a footer built from FooterViewModel whenever the
                        // current footer's type differs from that type.
                        if (footerType != typeof(FooterViewModel))
                        {
                            Xamarin.Forms.View footer = _viewFactory.GetView<FooterViewModel>();
                            LoadSubview((int)PageViewType.Footer, footer);
                        }
                    }
                    else if (footerType != typeof(UI.View.FooterBackView))
                    {
                        Xamarin.Forms.View footer = _viewFactory.GetView<FooterBackViewModel>();
                        LoadSubview((int)PageViewType.Footer, footer);
                    }
                }
            }
        }
    }
}
