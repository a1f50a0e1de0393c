/*
 * One page of case logs together with the total item count.
 */
using GarmeRia.Network.Common.Models;
using System.Collections.Generic;

namespace CATI.Core.Network
{
    public class ResponseCaseLogList : Response
    {
        public IEnumerable<CaseLog> Items { get; set; }
        public int TotalItems { get; set; }
    }
}
