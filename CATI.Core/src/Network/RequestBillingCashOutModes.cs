/*
 * Describes a parameterless GET for the available cash-out modes, answered by
 * ResponseBillingCashOutModes.
 */
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingCashOutModes : Request<ResponseBillingCashOutModes>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/cashoutmodes";

        public RequestBillingCashOutModes()
            : base(TYPE, PATH)
        {

        }
    }
}
