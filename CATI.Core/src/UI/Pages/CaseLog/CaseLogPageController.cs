/*
 * Runs the case log page. Its body starts as the case log home view, and each time a body is
 * loaded the header and footer are adjusted to match it. A close icon in the header's right slot
 * is hidden on the home view and shown on any other body; tapping it reloads the home view, which
 * goes through the same adjustment. Footer changes are made through LoadSubview with a separate
 * key, so they do not re-run the body logic. Cached case log data is cleared before each
 * appearance.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CaseLog
{
    using View = Xamarin.Forms.View;

    public class CaseLogPageController : CatiHeaderBodyFooterPageController
    {
        /// <summary>
        /// Keys that the base LoadSubview uses to tell the body slot from the footer slot.
        /// </summary>
        private const int BodySubviewKey = 1;
        private const int FooterSubviewKey = 5;

        private readonly IViewFactory _viewFactory;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly ILocationService _locationService;

        public ContentView CloseIconView { get; }

        public CaseLogPageController(IInversionOfControl ioc, IViewFactory viewFactory) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

            _interviewerPollManager = ioc.Get<InterviewerPollManager>();
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));

            // One close icon is built here and reused for every body load; it stays hidden until a
            // body other than the home view is shown.
            CloseIconView = new ContentView
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = CATIFontPath.GetFontPath(),
                    FontSize = 40,
                    TextColor = AppResourceConstants.PrimaryWhite,
                    Text = global::CATI.Core.Resources.Fonts.CATI.Font.CloseCircle
                }
            };

            CloseIconView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(
                    () =>
                    {
                        CloseAction();
                    }
                )
            });
        }

        public override void OnAppearing()
        {
            // The cache is cleared before the base appearing logic runs.
            _interviewerPollManager.ClearCachedCaseLogData();
            base.OnAppearing();
        }

        public override View StartingBody()
        {
            return _viewFactory.GetView<CaseLogHomeViewModel>();
        }

        public override void LoadSubview(int key, View view)
        {
            // The base loads the view first. Only body loads reach the checks below; footer loads
            // use FooterSubviewKey and return right after the base call.
            base.LoadSubview(key, view);

            if(key == BodySubviewKey)
            {
                Type bodyType = view.GetType();
                Type headerType = Header?.GetType();
                Type footerType = Footer?.GetType();

                if (headerType != null)
                {
                    if (Header.BindingContext is HeaderViewModel viewModel)
                    {
                        // The icon is attached only when the header's right slot is empty, so an
                        // existing custom view is not replaced and the icon is not attached twice.
                        if(viewModel.CustomViewRight == null)
                        {
                            CloseIconView.IsVisible = false;
                            viewModel.CustomViewRight = CloseIconView;
                        }

                        // For example, loading CaseLogHomeView hides the icon, while loading any
                        // other body view shows it.
                        CloseIconView.IsVisible = bodyType != typeof(CaseLogHomeView);
                    }
                }

                if (footerType != null)
                {
                    // The home body gets the standard footer and every other body gets the back
                    // footer; each is loaded only when the current footer's type differs from the
                    // one it is checked against.
                    if(bodyType == typeof(CaseLogHomeView))
                    {
                        if(footerType != typeof(FooterViewModel))
                        {
                            View footerView = _viewFactory.GetView<FooterViewModel>();
                            LoadSubview(FooterSubviewKey, footerView);
                        }
                    }
                    else
                    {
                        if (footerType != typeof(FooterBackView))
                        {
                            View footerView = _viewFactory.GetView<FooterBackViewModel>();
                            LoadSubview(FooterSubviewKey, footerView);
                        }
                    }
                }
            }
        }

        public void CloseAction()
        {
            // Closing reloads the starting body into the body slot, so the header icon and footer
            // are reset by LoadSubview.
            View homeView = StartingBody();
            LoadSubview(BodySubviewKey, homeView);
        }
    }
}
