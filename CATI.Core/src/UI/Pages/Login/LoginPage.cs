/*
 * Login page type; all layout and behavior come from its base class.
 */
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Login
{
    public class LoginPage : CatiHeaderBodyFooterPage
    {
        public LoginPage()
        {

        }
    }
}
