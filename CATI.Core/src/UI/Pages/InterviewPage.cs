/*
 * Interview page, a header-body-footer page with its background fixed to white.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages
{
    public class InterviewPage : CatiHeaderBodyFooterPage
    {
        public InterviewPage() : base(Color.White)
        {
        }
    }
}
