/*
 * Page controller that, on load, fills the loading overlay, the header and footer subviews and the
 * body, in that order. Each step has its own try/catch, so an exception is logged and the later
 * steps still run. Subclasses override StartingHeader, StartingFooter and StartingBody, and a null
 * return skips that slot. The default body is null, so no body loads unless a subclass supplies
 * one. Back-button handling is passed to the body's view model.
 */
using System;
using GarmeRia.Core;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class CatiHeaderBodyFooterPageController : HeaderBodyFooterPageController
    {
        /// <summary>
        /// Slot ids passed to LoadSubview. The body is not given an id here because it is loaded
        /// through LoadBody.
        /// </summary>
        private const int LoadingOverlaySubviewId = 2;
        private const int HeaderSubviewId = 4;
        private const int FooterSubviewId = 5;

        private readonly IViewFactory _viewFactory;

        public CatiHeaderBodyFooterPageController(IInversionOfControl ioc)
        {
            if (ioc == null)
            {
                throw new ArgumentNullException(nameof(ioc));
            }

            // The view factory is resolved once from the container and used by the default header
            // and footer methods.
            _viewFactory = ioc.Get<IViewFactory>();
        }

        public override void OnLoad()
        {
            base.OnLoad();

            try
            {
                // The loading overlay is loaded first, ahead of the header, footer and body.
                View loadingOverlay = new LoadingOverlay();
                LoadSubview(LoadingOverlaySubviewId, loadingOverlay);
            }
            catch (Exception ex)
            {
                Log.Error("Exception while loading the loading overlay", ex);
            }

            try
            {
                var header = StartingHeader();
                if (header != null) LoadSubview(HeaderSubviewId, header);
            }
            catch (Exception ex)
            {
                Log.Error("Exception while loading the header", ex);
            }

            try
            {
                var footer = StartingFooter();
                if (footer != null) LoadSubview(FooterSubviewId, footer);
            }
            catch (Exception ex)
            {
                Log.Error("Exception while loading the footer", ex);
            }

            try
            {
                var body = StartingBody();
                if (body != null) LoadBody(body);
            }
            catch (Exception ex)
            {
                Log.Error("Exception while loading the starting body", ex);
            }

        }

        /// <summary>
        /// Returns true unless the body's view model explicitly returns false. For example, a view
        /// model whose OnBackButton returns false makes this method return false.
        /// </summary>
        public override bool OnBackButton()
        {
            if (Body.BindingContext is ViewModelBase viewModel)
            {
                return viewModel?.OnBackButton() != false;
            }

            // The same result of true applies when the body's binding context is not a
            // ViewModelBase.
            return true;
        }

        /// <summary>
        /// Default header is the view the factory maps to HeaderViewModel. Override and return null
        /// to load no header.
        /// </summary>
        public virtual View StartingHeader()
        {
            return _viewFactory.GetView<HeaderViewModel>();
        }

        /// <summary>
        /// No default body: a subclass must override this for OnLoad to call LoadBody.
        /// </summary>
        public virtual View StartingBody()
        {
            return null;
        }

        /// <summary>
        /// Default footer is the view the factory maps to FooterViewModel. Override and return null
        /// to load no footer.
        /// </summary>
        public virtual View StartingFooter()
        {
            return _viewFactory.GetView<FooterViewModel>();
        }
    }
}
