/*
 * Declares the GET request for the signed-in interviewer's profile, whose reply is read into
 * ResponseGetEnumeratorInfo.
 */
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.AuthenticationEmail.Network
{
    /// <summary>
    /// Fetches the logged-in interviewer's profile: GET api/enumerator/info.
    /// </summary>
    public class RequestGetEnumeratorInfo : Request<ResponseGetEnumeratorInfo>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "api/enumerator/info";

        /// <summary>
        /// Takes no parameters; the path alone names the request.
        /// </summary>
        public RequestGetEnumeratorInfo() : base(TYPE, PATH)
        {
        }
    }
}
