/*
 * Supplies the billing page's starting body and keeps its footer matched to the body that is
 * loaded. StartingBody asks the view factory for the earnings-home body and copies ForceRefresh
 * onto its view model, so ForceRefresh should be set before that call. LoadSubview lets the base
 * load each subview first. For key 1 it then asks the factory for a replacement footer when the
 * current footer's type differs from the type checked for that body.
 */
using CATI.Core.UI.Pages.CallBack;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    public class BillingPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IInversionOfControl _ioc;
        private readonly IViewFactory _viewFactory;

        public bool ForceRefresh { get; set; }

        public BillingPageController(IInversionOfControl ioc, IViewFactory viewFactory) : base(ioc)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        }

        public override View StartingBody()
        {
            return _viewFactory.GetView<EarningsHomeViewModel>((vm) =>
            {
                vm.ForceRefresh = ForceRefresh;
            });
        }

        public override void LoadSubview(int key, View view)
        {
            base.LoadSubview(key, view);

            if (key == 1)
            {
                var bodyType = view.GetType();
                var footerType = Footer?.GetType();
                // If no footer is loaded yet, nothing is replaced.
                if (footerType != null)
                {
                    if(bodyType == typeof(EarningsHomeView))
                    {
                        if(footerType != typeof(FooterViewModel))
                        {
                            var newView = _viewFactory.GetView<FooterViewModel>(null);
                            // This recursive call uses the footer key, so the body check runs
                            // again only if that key also equals 1.
                            LoadSubview((int)PageViewType.Footer, newView);
                        }
                    } 
                    else if(footerType != typeof(FooterBackView))
                    {
                        var newView = _viewFactory.GetView<FooterBackViewModel>(null);
						LoadSubview((int)PageViewType.Footer, newView);
					}
				}
			}
		}
    }
}
