/*
 * Describes a GET for the interviewer's billing balance, answered by ResponseBillingBalance.
 */
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingBalance : Request<ResponseBillingBalance>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/balance";
        public const string KEY_IS_MOCK = "ismock";

        public RequestBillingBalance(bool isMock = false)
            : base(TYPE, PATH)
        {
            // Mock mode adds ismock=true as a parameter and logs at Critical, so its use shows in
            // the log.
            if (isMock)
            {
                Log.Critical("isMock is set to true");
                AddParameter(KEY_IS_MOCK, "true");
            }
        }
    }
}
