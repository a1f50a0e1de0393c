/*
 * A header-body-footer page whose background is fixed to white instead of the themed resource
 * colour.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    public class CallBackPage : CatiHeaderBodyFooterPage
    {
        public CallBackPage() : base(Color.White)
        {
        }
    }
}
