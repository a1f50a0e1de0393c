/*
 * Settings page that passes Color.White to its base page constructor.
 */
using CATI.Core.UI.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages {
public class SettingsPage : CatiHeaderBodyFooterPage {
        public SettingsPage() : base(Color.White) {
        }
    }
}
