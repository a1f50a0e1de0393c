/*
 * Case log page, a header-body-footer page with its background fixed to white.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    public class CaseLogPage : CatiHeaderBodyFooterPage
    {
        public CaseLogPage() : base(Color.White)
        {
        }
    }
}
