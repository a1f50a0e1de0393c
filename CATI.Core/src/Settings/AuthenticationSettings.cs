/*
 * Supplies the app authentication token as a fixed constant that is the same for every instance.
 */
using GarmeRia.Package.Authentication;

namespace CATI.Core.Settings
{
    public class AuthenticationSettings : IAuthenticationSettings
    {
        public const string DEFAULT_TOKEN = "BASIC YOUR_APP_AUTH_TOKEN";

        public string AppAuthToken => DEFAULT_TOKEN;
    }
}
