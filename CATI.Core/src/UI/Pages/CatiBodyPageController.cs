/*
 * Controller for body-only pages. On load it runs the base logic, adds the shared loading overlay,
 * and then loads the body returned by StartingBody. Subclasses override StartingBody to supply
 * that body. The default returns null, and then no body is loaded.
 */
using System;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    using View = Xamarin.Forms.View;

    public class CatiBodyPageController : BodyPageController
    {
        private readonly IViewFactory _viewFactory;

        public CatiBodyPageController(IInversionOfControl ioc)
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

            View startingBody = StartingBody();
            if (startingBody != null) LoadBody(startingBody);
        }

        public virtual View StartingBody()
        {
            return null;
        }
    }
}
