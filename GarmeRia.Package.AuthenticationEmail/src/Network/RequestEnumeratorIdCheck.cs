using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Asks the server what it knows of an e-mail: GET api/enumerator/idcheck?email=.
    /// </summary>
    public class RequestEnumeratorIdCheck : Request<ResponseEnumeratorIdCheck>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "api/enumerator/idcheck";
        public const string KEY_EMAIL = "email";

        public RequestEnumeratorIdCheck(string email) : base(TYPE, PATH)
        {
            AddParameter(KEY_EMAIL, email);
        }
    }

    /// <summary>
    /// The e-mail check's answer.
    /// </summary>
    public class ResponseEnumeratorIdCheck : Response
    {
        /// <summary>
        /// A <see cref="RequestEnumeratorIdCodes"/> value.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// True when the user must set a new password before logging in.
        /// </summary>
        public bool NeedPWReset { get; set; }
    }
}
