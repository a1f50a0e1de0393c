/*
 * Drives the calls page: it picks the starting body from whether the enumerator does feedback
 * calls (manager home view or callback list), and on each load under key 1 it shows or hides a
 * close icon in the header and swaps the footer. The starting view gets a plain footer and any
 * other view gets a back footer. Tapping the close icon reloads the starting body, which runs the
 * same adjustments again.
 */
using CATI.Core.Extensions;
using CATI.Core.Resources.Fonts;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallsPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly ILocationService _locationService;
        public ContentView CloseIconView { get; }
        public CallsPageController(IInversionOfControl ioc, IViewFactory viewFactory, EnumeratorService enumeratorService) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));

            // Built once and hidden; LoadSubview places it into the header's right slot the first
            // time a body loads.
            CloseIconView = new ContentView()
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
            CloseIconView.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => CloseAction()) });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returns a new view on every call, so closing back to the start rebuilds the home or list
        /// view instead of reusing an old instance.
        /// </summary>
        public override View StartingBody()
        {
            if (_enumeratorService.EnumeratorInfo?.DoesFeedbackCalls() ?? false)
            {
                return _viewFactory.GetView<CallsManagerHomeViewModel>();
            }

            return _viewFactory.GetView<CallBacksPollsViewModel>();
        }
        /// <summary>
        /// The base load runs first, so Header and Footer already reflect the current subviews;
        /// footer loads issued below re-enter this method with the footer key.
        /// </summary>
        public override void LoadSubview(int key, View view)
        {
            base.LoadSubview(key, view);
            if (key == 1)
            { 
                // control appearance of quitting icon
                var viewType = view.GetType();
                var headerType = Header?.GetType();
                var footerType = Footer?.GetType();

                bool managerCallBackOptions = _enumeratorService?.EnumeratorInfo?.DoesFeedbackCalls() ?? false;

                if (headerType != null)
                {
                    if (Header.BindingContext is HeaderViewModel model)
                    {
                        // The icon is installed only into an empty slot, so it never replaces
                        // another custom view there.
                        if (model.CustomViewRight == null)
                        {
                            CloseIconView.IsVisible = false;
                            model.CustomViewRight = CloseIconView;
                        }

                        // The icon is hidden only on the role's starting view: for a manager,
                        // opening the quality-check list shows it, and returning to
                        // CallsManagerHomeView hides it.
                        if (managerCallBackOptions)
                        {
                            // manager on home page
                            CloseIconView.IsVisible = (viewType != typeof(CallsManagerHomeView));
                        }
                        else
                        {
                            // call backs on detail list
                            CloseIconView.IsVisible = (viewType != typeof(CallBacksPollsView));
                        }
                    }
                }

                // Footer swaps happen only if a footer already exists, and the type checks skip
                // reloading one that is already the right kind.
                if (footerType != null)
                {
                    if (managerCallBackOptions)
                    {
                        if (viewType == typeof(CallsManagerHomeView))
                        {
                            if (footerType != typeof(FooterView))
                            {
                                var footerView = _viewFactory.GetView<FooterViewModel>();
                                LoadSubview((int)PageViewType.Footer, footerView);
                            }
                        }
                        else if (footerType != typeof(FooterBackView))
                        {
                            var footerView = _viewFactory.GetView<FooterBackViewModel>();
                            LoadSubview((int)PageViewType.Footer, footerView);
                        }
                    }
                    else
                    {
                        // Without feedback calls the callback list is the starting view, so it
                        // gets the plain footer and every other body gets the back footer.
                        if (viewType == typeof(CallBacksPollsView))
                        {
                            if (footerType != typeof(FooterView))
                            {
                                var footerView = _viewFactory.GetView<FooterViewModel>();
                                LoadSubview((int)PageViewType.Footer, footerView);
                            }
                        }
                        else if (footerType != typeof(FooterBackView))
                        {
                            var footerView = _viewFactory.GetView<FooterBackViewModel>();
                            LoadSubview((int)PageViewType.Footer, footerView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a fresh starting body through LoadSubview, which also resets the icon and footer
        /// when the body key is 1.
        /// </summary>
        private void CloseAction()
        {
            var subViewToLoad = StartingBody();
            LoadSubview((int)PageViewType.Body, subViewToLoad);
        }
    }
}
