/*
 * Interview screen built on the shared header, body and footer page, with a white background.
 */
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewPage : CatiHeaderBodyFooterPage
    {
        public InterviewPage() : base(Color.White)
        {
        }
    }
}
