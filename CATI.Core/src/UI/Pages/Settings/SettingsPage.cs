/*
 * Settings page shell: a header, body and footer page with a white background.
 */
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsPage : CatiHeaderBodyFooterPage
    {
        public SettingsPage() : base(Color.White)
        {
        }
    }
}
