/*
 * Supplies the app-level authentication token as a read-only setting.
 */
namespace GarmeRia.Package.Authentication
{
    public interface IAuthenticationSettings
    {
        string AppAuthToken { get; }
    }
}
