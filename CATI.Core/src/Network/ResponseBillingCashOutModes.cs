/*
 * Reply listing cash-out methods, which its own ParseResponse reads from a JSON array.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System;
using System.Collections.Generic;

namespace CATI.Core.Network
{
    public class ResponseBillingCashOutModes : ResponseSelfParse
    {
        public IList<BillingCashOutMethod> Items { get; set; }

        /// <summary>
        /// HttpCode is recorded before deserializing, and any parse exception is stored in
        /// NetworkEx instead of thrown, so the return value is always true.
        /// </summary>
        public override bool ParseResponse(int httpCode, string body)
        {
            try
            {
                HttpCode = httpCode;
                Items = JsonSerializer.Deserialize<IList<BillingCashOutMethod>>(body);
            }
            catch (Exception e)
            {
                NetworkEx = e;
            }
            return true;
        }
    }
}
