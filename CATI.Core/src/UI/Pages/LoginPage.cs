/*
 * Login page with no content of its own beyond its base page.
 */
using CATI.Core.UI.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages {

    public class LoginPage : CatiHeaderBodyFooterPage {

        public LoginPage() { }
    }
}
