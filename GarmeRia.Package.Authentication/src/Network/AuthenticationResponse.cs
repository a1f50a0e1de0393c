using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Authentication.Network
{
    /// <summary>
    /// Result of an authentication attempt; Token and UserId are what a caller would pass to
    /// SetToken and SetUserId.
    /// </summary>
    public class AuthenticationResponse : Response
    {
        /// <summary>
        /// The response code of the server request
        /// </summary>
        public AuthenticationResponseCode ResponseCode { get; set; }
        
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// Parsed token
        /// </summary>
        public string Token { get; set; }

        public string UserId { get; set; }
    }
}
