/*
 * Outcomes of a registration check; Error_Unknown is int.MaxValue, the largest value.
 */
namespace GarmeRia.Package.Authentication
{
    public enum IsRegisteredResponse
    {
        Registered = 0,
        NotRegistered = 1,
        Error_NoNetworkError = 2,
        Error_InvalidNumber = 3,
        Error_NotMobileNumber = 4,
        Error_Unknown = 2147483647,
    }
}
