/*
 * Declares a calls-area page that passes white to its header-body-footer base constructor.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.PagesWithSubviews;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallBackPage : CatiHeaderBodyFooterPage   
    {
        public CallBackPage() : base(Color.White) { }
    }
}
