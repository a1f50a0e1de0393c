using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Sets the password with the e-mailed confirmation code:
    /// POST api/enumerator/updatepassword {email, confirmationCode, password}.
    /// </summary>
    public class RequestUpdatePassword : Request<ResponseUpdatePassword>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "api/enumerator/updatepassword";

        public RequestUpdatePassword() : base(TYPE, PATH)
        {
        }

        /// <summary>
        /// The body.
        /// </summary>
        public class RequestData
        {
            public string Email { get; set; }
            public string ConfirmationCode { get; set; }
            public string Password { get; set; }
        }
    }
}
