/*
 * Describes a POST to the save bank details endpoint, answered by ResponseBankDetailsSave; the
 * constructor adds no parameters.
 */
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBankDetailsSave : Request<ResponseBankDetailsSave>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "/api/interviewerbilling/savebankdetails";

        public RequestBankDetailsSave()
            : base(TYPE, PATH)
        {

        }
    }
}
