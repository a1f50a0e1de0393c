/*
 * Describes a GET that fetches one case log, with the user poll state id sent as the
 * userPollStateId parameter.
 */
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestCaseLog : Request<ResponseCaseLog>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/caselog/byid";

        public RequestCaseLog(string userPollStateId)
            : base(TYPE, PATH)
        {
            AddParameter("userPollStateId", userPollStateId);
        }
    }
}
