/*
 * Billing page shell that passes Color.White to the shared header-body-footer base page.
 */
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    public class BillingPage : CatiHeaderBodyFooterPage
    {
        public BillingPage() : base(Color.White) { }
    }
}
