/*
 * Describes a GET for one billing transaction, parsed into Models.BillingTransaction, with the id
 * placed in the path and an optional ismock=true flag that is also logged at Critical.
 */
using GarmeRia.Core;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingTransaction : Request<Models.BillingTransaction>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "/api/interviewerbilling/transaction";
        public const string KEY_IS_MOCK = "ismock";

        private readonly long _transactionId;

        public RequestBillingTransaction(long transactionId, bool isMock = false)
            : base(TYPE, PATH)
        {
            _transactionId = transactionId;
            if (isMock)
            {
                Log.Critical("isMock is set to true");
                AddParameter(KEY_IS_MOCK, "true");
            }
        }
        /// <summary>
        /// Appends the id as a path segment; for example, id 42 gives
        /// /api/interviewerbilling/transaction/42.
        /// </summary>
        public override string Path => $"{PATH}/{_transactionId}";
    }
}
