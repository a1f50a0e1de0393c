using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Has the server e-mail a confirmation code for setting the password:
    /// POST api/enumerator/confirmationcode {email}.
    /// </summary>
    public class RequestConfirmationCode : Request<ResponseGeneric>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "api/enumerator/confirmationcode";

        public RequestConfirmationCode() : base(TYPE, PATH)
        {
        }

        /// <summary>
        /// The body.
        /// </summary>
        public class RequestData
        {
            public string Email { get; set; }
        }
    }
}
