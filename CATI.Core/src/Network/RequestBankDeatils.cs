/*
 * Describes a GET to the interviewer billing bank details endpoint, answered by
 * ResponseBankDetails; it sends no parameters.
 */
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBankDeatils : Request<ResponseBankDetails>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/bankdetails";

        public RequestBankDeatils()
            : base(TYPE, PATH)
        {

        }
    }
}
