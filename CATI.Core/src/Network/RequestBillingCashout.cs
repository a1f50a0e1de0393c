/*
 * Describes a POST that requests a bank transfer cash-out, answered by ResponseGeneric. The nested
 * Data type carries the body fields: whether to save the bank details, the chosen price point id
 * and the bank details.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class RequestBillingCashout : Request<ResponseGeneric>
    {
        public const RequestType TYPE = RequestType.Post;
        public const string PATH = "/api/interviewerbilling/banktransfercashout";

        public RequestBillingCashout()
            : base(TYPE, PATH)
        {

        }

        public class Data
        {
            public bool AcceptSaveBankDetails { get; set; }
            public long PricePointId { get; set; }
            public BankDetails InterviewerBankDetails { get; set; }
        }
    }
}
