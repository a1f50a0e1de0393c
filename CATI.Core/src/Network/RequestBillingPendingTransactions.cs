/*
 * Describes a paged GET for pending billing transactions, answered by
 * ResponseBillingPendingTransactions; page and pageSize are sent as given, with no range checks.
 */
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingPendingTransactions : Request<ResponseBillingPendingTransactions>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/pendingtransactions";
        public const string KEY_PAGE = "page";
        public const string KEY_PAGE_SIZE = "pageSize";
        public const string KEY_IS_MOCK = "ismock";

        public RequestBillingPendingTransactions(int page, int pageSize, bool isMock = false)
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
