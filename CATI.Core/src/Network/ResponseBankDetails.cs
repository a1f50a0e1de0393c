/*
 * Reply holding a list of bank details, which its own ParseResponse reads from a JSON array body.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System;
using System.Collections.Generic;

namespace CATI.Core.Network
{
    public class ResponseBankDetails : ResponseSelfParse
    {
        public IList<BankDetails> BankDetails { get; set; }

        /// <summary>
        /// HttpCode is set before deserializing, so it survives a parse failure. The exception goes
        /// to NetworkEx, and true is returned either way.
        /// </summary>
        public override bool ParseResponse(int httpCode, string body)
        {
            try
            {
                HttpCode = httpCode;
                BankDetails = JsonSerializer.Deserialize<IList<BankDetails>>(body);
            }
            catch (Exception e)
            {
                NetworkEx = e;
            }
            return true;
        }
    }
}
