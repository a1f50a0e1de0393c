using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Saves the profile the interviewer filled in: POST api/enumerator/saveprofile with the
    /// <see cref="Models.EnumeratorInfo"/> as body.
    /// </summary>
    public class RequestSendEnumeratorInfo : Request<ResponseSendEnumeratorInfo>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "api/enumerator/saveprofile";

        public RequestSendEnumeratorInfo() : base(TYPE, PATH)
        {
        }
    }

    /// <summary>
    /// The session the server issues for the saved profile.
    /// </summary>
    public class ResponseSendEnumeratorInfo : Response
    {
        public string SessionToken { get; set; }
        public string UserId { get; set; }
    }
}
