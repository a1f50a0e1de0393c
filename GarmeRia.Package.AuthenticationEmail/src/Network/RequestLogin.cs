using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Logs in with e-mail and password: POST api/enumerator/login {email, password, backdoorEmail?}.
    /// 401 for a wrong password, 403 for an inactive or blocked account or a refused side door.
    /// </summary>
    public class RequestLogin : Request<ResponseLogin>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "api/enumerator/login";

        public RequestLogin() : base(TYPE, PATH)
        {
        }

        /// <summary>
        /// The body; <see cref="BackdoorEmail"/> names the interviewer a staff member acts for.
        /// </summary>
        public class RequestData
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string BackdoorEmail { get; set; }
        }
    }

    /// <summary>
    /// The session the login opened.
    /// </summary>
    public class ResponseLogin : Response
    {
        public string SessionToken { get; set; }
        public string UserId { get; set; }
    }
}
