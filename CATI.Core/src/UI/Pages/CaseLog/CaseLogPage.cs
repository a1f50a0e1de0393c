/*
 * Case log page shell with a white background; its layout comes from the base page.
 */
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CaseLog
{
    public class CaseLogPage : CatiHeaderBodyFooterPage
    {
        public CaseLogPage() : base(Color.White)
        {
        }
    }
}
