/*
 * One page of billing transactions, with a total record count for paging and a status value.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using System.Collections.Generic;

namespace CATI.Core.Network
{
    public class ResponseBillingTransactions : Response
    {
        public long TotalRecords { get; set; }
        public IList<BillingTransaction> Items { get; set; }
        public BillingTransactionStatus Status { get; set; }
    }
}
