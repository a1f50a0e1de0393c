namespace GarmeRia.Package.Authentication.Network
{
    public enum AuthenticationResponseCode
    {
        Success = 0,
        NoInternet = 1,
        MalFormed = 2,
        LoginPasswordMismatch = 3,
        /// <summary>
        /// The server could not be reached because of a socket error.
        /// </summary>
        SocketException = 4,
        /// <summary>
        /// The names the login views use, joined to the codes that mean the same.
        /// </summary>
        AuthFailure = LoginPasswordMismatch,
        NetworkNotAvailable = NoInternet,
        AuthenticationUriError = MalFormed,
        /// <summary>
        /// The two catch-all codes sit at the top of the int range, apart from the specific codes.
        /// </summary>
        Exception = 2147483646,
        Unknown = 2147483647,
    }
}
