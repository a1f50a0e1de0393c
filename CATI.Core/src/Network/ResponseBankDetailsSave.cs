/*
 * Reply holding the saved bank details, which its own ParseResponse reads from a single JSON
 * object.
 */
using CATI.Core.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;
using System;

namespace CATI.Core.Network
{
    public class ResponseBankDetailsSave : ResponseSelfParse
    {
        public BankDetails Details { get; set; }

        /// <summary>
        /// HttpCode is set first, so it survives a parse failure; the exception goes to NetworkEx
        /// and the method still returns true.
        /// </summary>
        public override bool ParseResponse(int httpCode, string body)
        {
            try
            {
                HttpCode = httpCode;
                Details = JsonSerializer.Deserialize<BankDetails>(body);
            }
            catch (Exception e)
            {
                NetworkEx = e;
            }
            return true;
        }
    }
}
