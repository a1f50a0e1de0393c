/*
 * Drives the case log page, whose body always starts at the case log home view. Each body load
 * shows a header close icon on any non-home body. It also picks a plain footer for the home view
 * and a back footer elsewhere. Tapping the icon, or calling CloseAction from other code, reloads
 * the home body. The poll manager's cached case log data is cleared every time the page appears.
 */
using System;
using CATI.Core.Services;
using CATI.Core.UI.View;
using CATI.Core.UI.ViewModels;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    using View = Xamarin.Forms.View;

    public class CaseLogPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly ILocationService _locationService;

        /// <summary>
        /// A single instance shared with the header's right slot. It stays hidden until a non-home
        /// body is loaded.
        /// </summary>
        public ContentView CloseIconView { get; }

        public CaseLogPageController(IInversionOfControl ioc, IViewFactory viewFactory) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _interviewerPollManager = ioc.Get<InterviewerPollManager>();
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));

            CloseIconView = new ContentView
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = Resources.Fonts.CATIFontPath.GetFontPath(),
                    FontSize = 40,
                    TextColor = AppResourceConstants.PrimaryWhite,
                    Text = Resources.Fonts.CATI.Font.CloseCircle,
                }
            };

            CloseIconView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    CloseAction();
                })
            });
        }

        public override void OnAppearing()
        {
            // Runs on every appearance, before the base logic, so case log data cached during an
            // earlier visit is dropped each time the page comes back.
            _interviewerPollManager.ClearCachedCaseLogData();
            base.OnAppearing();
        }

        public override View StartingBody()
        {
            return _viewFactory.GetView<CaseLogHomeViewModel>();
        }

        /// <summary>
        /// Only body loads adjust the header and footer. The nested footer loads below take the
        /// base path and stop there.
        /// </summary>
        public override void LoadSubview(int key, View view)
        {
            // - this is to prepare for access control
            // - this is to hide { Header->'Action View' } per context
            // - this is to hide { Footer } per context
            base.LoadSubview(key, view);

            if (key == (int)PageViewType.Body)
            {
                System.Type curScreenType = view.GetType();

                System.Type headerType = Header?.GetType();
                if (headerType != null)
                {
                    var barVm = Header.BindingContext as HeaderViewModel;
                    if (barVm != null)
                    {
                        // Attached once, and only if the header's right slot is empty, so an
                        // existing custom view is left in place.
                        if (barVm.CustomViewRight == null)
                        {
                            CloseIconView.IsVisible = false;
                            barVm.CustomViewRight = CloseIconView;
                        }

                        // For example, loading CaseLogHomeView hides the icon, and loading any
                        // other body type shows it.
                        CloseIconView.IsVisible = curScreenType != typeof(CaseLogHomeView);
                    }
                }

                System.Type footerType = Footer?.GetType();
                // The footer is swapped only when one exists and is the wrong type: FooterView for
                // the home view, FooterBackView elsewhere.
                if (footerType != null)
                {
                    if (curScreenType == typeof(CaseLogHomeView))
                    {
                        if (footerType != typeof(FooterView))
                        {
                            View footerView = _viewFactory.GetView<FooterViewModel>();
                            LoadSubview((int)PageViewType.Footer, footerView);
                        }
                    }
                    else
                    {
                        if (footerType != typeof(FooterBackView))
                        {
                            View footerView = _viewFactory.GetView<FooterBackViewModel>();
                            LoadSubview((int)PageViewType.Footer, footerView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public, so code other than the icon's tap handler can also send the page back to its
        /// home body.
        /// </summary>
        public void CloseAction()
        {
            View startingView = StartingBody();
            LoadSubview((int)PageViewType.Body, startingView);
        }
    }
}
