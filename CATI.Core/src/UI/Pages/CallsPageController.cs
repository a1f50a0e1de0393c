/*
 * Drives the calls page. It picks the first body from the enumerator's access and keeps the header
 * and footer in step with whichever body is shown. StartingBody chooses the home view: the calls
 * manager when EnumeratorInfo reports feedback calls, otherwise the callbacks-and-polls list. Each
 * body load through LoadSubview shows the header close icon on every non-home body and swaps in a
 * plain footer or a back footer. Tapping the icon calls CloseAction, which reloads the home body.
 */
using System;
using CATI.Core.Extensions;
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

    public class CallsPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly ILocationService _locationService;

        /// <summary>
        /// Built once per controller and reused. LoadSubview puts this same instance in the
        /// header's right slot and only toggles its visibility, and it starts hidden.
        /// </summary>
        public ContentView CloseIconView { get; }

        public CallsPageController(IInversionOfControl ioc, IViewFactory viewFactory, EnumeratorService enumeratorService) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            // Looked up optionally through TryGet, unlike the view factory and enumerator service,
            // which are required constructor arguments.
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

            // A tap goes back to the home body through CloseAction. That reruns LoadSubview, which
            // hides the icon again.
            CloseIconView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { CloseAction(); })
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// When EnumeratorInfo is null, a missing enumerator is treated like one without
        /// feedback-calls access, so the callbacks-and-polls view is chosen.
        /// </summary>
        public override View StartingBody()
        {
            var enumInfo = _enumeratorService.EnumeratorInfo;
            var hasCallsAccess = false;
            if (enumInfo != null) hasCallsAccess = enumInfo.DoesFeedbackCalls();

            if (hasCallsAccess) return _viewFactory.GetView<CallsManagerHomeViewModel>();
            return _viewFactory.GetView<CallBacksPollsViewModel>();
        }

        /// <summary>
        /// The base load runs first so the new view is in place. Header and footer are then
        /// adjusted only for body loads. Footer loads skip that block, so the nested footer
        /// LoadSubview calls below do not recurse further.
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
                        // The icon is attached only when the header has no custom right view. It
                        // therefore never replaces a view set elsewhere and is not added again on
                        // each body change.
                        if (barVm.CustomViewRight == null)
                        {
                            CloseIconView.IsVisible = false;
                            barVm.CustomViewRight = CloseIconView;
                        }

                        // Access is recomputed on every body load, so a change to the enumerator's
                        // access takes effect at the next navigation. A null EnumeratorInfo counts
                        // as no access.
                        var hasCallsAccess = _enumeratorService?.EnumeratorInfo?.DoesFeedbackCalls() ?? false;
                        // For example, with feedback calls and a CallBacksPollsView body, the icon
                        // shows, since only CallsManagerHomeView counts as home. Without feedback
                        // calls, the same body hides it.
                        if (hasCallsAccess)
                            CloseIconView.IsVisible = curScreenType != typeof(CallsManagerHomeView);
                        else
                            CloseIconView.IsVisible = curScreenType != typeof(CallBacksPollsView);
                    }
                }

                System.Type footerType = Footer?.GetType();
                // Nothing is swapped when no footer has been loaded yet.
                if (footerType != null)
                {
                    var hasCallsAccess = _enumeratorService?.EnumeratorInfo?.DoesFeedbackCalls() ?? false;
                    // The home view for the current access gets FooterView and every other body
                    // gets FooterBackView. The type check avoids rebuilding a footer that is
                    // already the right kind.
                    if (hasCallsAccess)
                    {
                        if (curScreenType == typeof(CallsManagerHomeView))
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
                    else
                    {
                        if (curScreenType == typeof(CallBacksPollsView))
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
        }

        /// <summary>
        /// StartingBody is asked again, so the home view chosen follows the enumerator's current
        /// access rather than the access it had when the page first loaded.
        /// </summary>
        private void CloseAction()
        {
            View startingView = StartingBody();
            LoadSubview((int)PageViewType.Body, startingView);
        }
    }
}
