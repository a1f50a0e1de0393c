/*
 * Describes a paged GET for billing transactions, answered by ResponseBillingTransactions; page
 * and pageSize are passed through unchecked.
 */
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingTransactions : Request<ResponseBillingTransactions>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/transactions";
        public const string KEY_PAGE = "page";
        public const string KEY_PAGE_SIZE = "pageSize";
        public const string KEY_IS_MOCK = "ismock";

        public RequestBillingTransactions(int page, int pageSize, bool isMock = false)
            : base(TYPE, PATH)
        {
            AddParameter(KEY_PAGE, page);
            AddParameter(KEY_PAGE_SIZE, pageSize);
            // Mock mode adds ismock=true and logs at Critical, so its use stands out in the log.
            if (isMock)
            {
                Log.Critical("isMock is set to true");
                AddParameter(KEY_IS_MOCK, "true");
            }
        }
    }
}
