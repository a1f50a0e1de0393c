/*
 * Base controller for the app's header-body-footer pages. On load it adds a loading overlay, then
 * the header and footer from overridable factory methods, and finally the starting body.
 * Subclasses override StartingBody and may override the header or footer factories, which default
 * to the standard header and footer views. Back-button handling is passed to the body's view model
 * when it is a ViewModelBase.
 */
using System;
using CATI.Core.UI.ViewModels;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    using View = Xamarin.Forms.View;

    public class CatiHeaderBodyFooterPageController : HeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;

        public CatiHeaderBodyFooterPageController(IInversionOfControl ioc)
        {
            if (ioc == null) throw new ArgumentNullException(nameof(ioc));
            _viewFactory = ioc.Get<IViewFactory>();
        }

        public override void OnLoad()
        {
            base.OnLoad();

            // This view is added in all pages
            View loadingView = new CATI.Core.UI.View.LoadingOverlay();
            LoadSubview((int)PageViewType.LoadingOverlay, loadingView);

            View startingHeader = StartingHeader();
            if (startingHeader != null) LoadSubview((int)PageViewType.Header, startingHeader);

            View startingFooter = StartingFooter();
            if (startingFooter != null) LoadSubview((int)PageViewType.Footer, startingFooter);

            // The body is loaded last, so subclass logic that reacts to a body load, such as
            // header icon and footer swaps, finds the header and footer already in place.
            View startingBody = StartingBody();
            if (startingBody != null) LoadBody(startingBody);
        }

        public override bool OnBackButton()
        {
            if (Body.BindingContext is ViewModelBase viewModel)
            {
                // The view model's answer is returned unchanged. A body whose binding context is
                // not a ViewModelBase gets true below.
                return viewModel?.OnBackButton() ?? true;
            }

            return true;
        }

        public virtual View StartingHeader()
        {
            return _viewFactory.GetView<HeaderViewModel>();
        }

        public virtual View StartingBody()
        {
            return null;
        }

        public virtual View StartingFooter()
        {
            return _viewFactory.GetView<FooterViewModel>();
        }
    }
}
