using System.Threading.Tasks;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;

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
        /// Sends the request; with <paramref name="isAuth"/> false it goes without the session token.
        /// </summary>
        public Task<ResponseGeneric> DoRequestAsync(RequestData data, IRestService restService, string endpoint,
            IAuthenticationProvider authProvider, bool isAuth = true)
        {
            return RequestExtensions.DoRequestAsync<RequestData, ResponseGeneric>(this, data, restService, endpoint, isAuth ? authProvider : null);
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
