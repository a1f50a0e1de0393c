/*
 * Registers the Authentication class with the container as a singleton, so every resolve shares
 * one instance and its cached token.
 */
using GarmeRia.InversionOfControl.Common;

namespace GarmeRia.Package.Authentication
{
    public static class GarmeRiaPackageAuthentication
    {
        public static void RegisterPackageLibraries(IInversionOfControl ioc)
        {
            ioc.RegisterType<Authentication>(singleton: true);
        }
    }
}
